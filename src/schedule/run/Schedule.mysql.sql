-- The schedule store (ScheduleManager) on MySQL / MariaDB: the scheduled reports, their variables and their runs.
CREATE TABLE Schedule (
  scheduleId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  sTitle VARCHAR(255) NOT NULL,
  sDescription TEXT NULL,
  templateFilename VARCHAR(1024) NOT NULL,
  reportFormat SMALLINT NOT NULL,
  runTime DATETIME NOT NULL,
  repeatType SMALLINT NOT NULL,
  runCycle SMALLINT NULL,
  runPeriod SMALLINT NULL,
  runDay SMALLINT NULL,
  runWeek SMALLINT NULL,
  runWeekday SMALLINT NULL,
  saveFolder VARCHAR(1024) NULL,
  saveNum INT NULL,
  emailTo VARCHAR(1024) NULL,
  revStamp BIGINT NOT NULL DEFAULT 0,
  runLast DATETIME NULL,
  runResult TEXT NULL,
  runNext DATETIME NOT NULL,
  timezone VARCHAR(255) NOT NULL,
  runCulture VARCHAR(64) NOT NULL,
  tSiteUrl VARCHAR(1024) NULL,
  system VARCHAR(64) NULL,
  dspGuid VARCHAR(64) NULL,
  isRptAsm VARCHAR(5) NULL,
  saveSiteUrl VARCHAR(1024) NULL
);
-- the revision stamp: every update of a row bumps it
CREATE TRIGGER ScheduleRevStamp BEFORE UPDATE ON Schedule FOR EACH ROW SET NEW.revStamp = OLD.revStamp + 1;
CREATE TABLE ScheduleVars (
  scheduleId BIGINT NOT NULL,
  varName VARCHAR(255) NOT NULL,
  varText TEXT NULL,
  varDate DATETIME NULL,
  varLong BIGINT NULL,
  varDouble DOUBLE NULL,
  calOffset SMALLINT NOT NULL,
  PRIMARY KEY (scheduleId, varName),
  FOREIGN KEY (scheduleId) REFERENCES Schedule (scheduleId)
);
CREATE TABLE ScheduleRun (
  runId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  scheduleId BIGINT NOT NULL,
  runTime DATETIME NOT NULL,
  runResult TEXT NULL,
  savedFile VARCHAR(1024) NULL,
  sentTo VARCHAR(1024) NULL,
  FOREIGN KEY (scheduleId) REFERENCES Schedule (scheduleId)
);
