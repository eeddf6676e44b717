/*
 * Stores and loads report schedules in relational tables: Schedule holds one row per schedule,
 * ScheduleVars holds its variables, and ScheduleRun rows are removed along with the schedule. Each
 * find, insert, update and delete opens its own connection through CreateConnection, runs inside
 * one read-committed transaction, and rolls back and rethrows on any failure. Reads turn each
 * Schedule row into a ScheduleItem through BuildScheduleItemFromResultSet, using column ordinals
 * cached in static fields from the first row seen. They attach variables with ReadMapVars only
 * after the row reader is closed. The static IsArrow flag picks the connection string and adds
 * five extra columns to reads, inserts and updates, so it must be set before the first query.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Kailua.net.obteren.utils;
using log4net;
using Microsoft.Win32;
using net.obteren.api.csharp;
using net.obteren.utils.ado;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.utils;
using ElraNo.Resources;
using System.Configuration;

namespace ElraNo.net.obteren.arrow.schedule.run
{
	/**
 * This class is used to manages the schedule in the database.  Auto Tag only uses the public methods, Arrow also uses the static methods.
 */
	public class ScheduleManager
	{
		/// <summary>
		/// Column ordinals for the Schedule table, filled once by GetOrdinals and shared by every
		/// later read in the process. ordScheduleId doubles as the sentinel, where -1 means not yet
		/// filled. Because the queries use select *, the cache holds only while every Schedule
		/// result set has the same column layout.
		/// </summary>
		private static int ordScheduleId = -1;
		private static int ordTitle;
		private static int ordDescription;
		private static int ordTemplateFilename;
		private static int ordReportFormat;
		private static int ordRunTime;
		private static int ordRepeatType;
		private static int ordRunCycle;
		private static int ordRunPeriod;
		private static int ordRunDay;
		private static int ordRunWeek;
		private static int ordRunWeekday;
		private static int ordSaveFolder;
		private static int ordSaveNum;
		private static int ordEmailTo;
		private static int ordRevStamp;
		private static int ordRunLast;
		private static int ordRunResult;
		private static int ordRunNext;
		private static int ordTimezone;
		private static int ordRunCulture;

		private static int ordSiteUrl;
		private static int ordSystem;
		private static int ordDataProfileGuid;
		private static int ordIsRptAsm;
		private static int ordSaveSiteUrl;

		/// <summary>
		/// Column ordinals for ScheduleVars, cached the same way by GetVarOrdinals, with
		/// ordVarScheduleId as the -1 sentinel.
		/// </summary>
		private static int ordVarScheduleId = -1;
		private static int ordVarName;
		private static int ordVarText;
		private static int ordVarDate;
		private static int ordVarLong;
		private static int ordVarDouble;
		private static int ordVarCalOffset;

		private static readonly ILog log = LogManager.GetLogger(typeof (ScheduleManager));

		/** set true if this is the encarnation for Arrow or false if for Auto Tag.*/
		public static bool IsArrow = false;

		/**
 * Set the var ordinals
 *
 * @param reader result set
 */

		private static void GetVarOrdinals(IDataRecord reader)
		{
			// Only the first record that reaches here fills the cache; later calls return at once.
			if (ordVarScheduleId != -1)
				return;

			ordVarName = reader.GetOrdinal("varName");
			ordVarText = reader.GetOrdinal("varText");
			ordVarDate = reader.GetOrdinal("varDate");
			ordVarLong = reader.GetOrdinal("varLong");
			ordVarDouble = reader.GetOrdinal("varDouble");
			ordVarCalOffset = reader.GetOrdinal("calOffset");
			// The sentinel field is assigned last. If any earlier GetOrdinal throws for a missing
			// column, the cache stays unfilled and the next call tries again.
			ordVarScheduleId = reader.GetOrdinal("scheduleId");
		}

		/**
	 * Set the ordinals for the scheduleItem
	 *
	 * @param reader result set
	 */
		private static void GetOrdinals(IDataRecord reader)
		{
			// Once the cache is filled this returns at once, so the five IsArrow columns below are
			// looked up only if IsArrow was already true on the first read. IsArrow must therefore
			// be set before any schedule is read.
			if (ordScheduleId != -1)
				return;

			ordTitle = reader.GetOrdinal("sTitle");
			ordDescription = reader.GetOrdinal("sDescription");
			ordTemplateFilename = reader.GetOrdinal("templateFilename");
			ordReportFormat = reader.GetOrdinal("reportFormat");
			ordRunTime = reader.GetOrdinal("runTime");
			ordRepeatType = reader.GetOrdinal("repeatType");
			ordRunCycle = reader.GetOrdinal("runCycle");
			ordRunPeriod = reader.GetOrdinal("runPeriod");
			ordRunDay = reader.GetOrdinal("runDay");
			ordRunWeek = reader.GetOrdinal("runWeek");
			ordRunWeekday = reader.GetOrdinal("runWeekday");
			ordSaveFolder = reader.GetOrdinal("saveFolder");
			ordSaveNum = reader.GetOrdinal("saveNum");
			ordEmailTo = reader.GetOrdinal("emailTo");
			ordRevStamp = reader.GetOrdinal("revStamp");
			ordRunLast = reader.GetOrdinal("runLast");
			ordRunResult = reader.GetOrdinal("runResult");
			ordRunNext = reader.GetOrdinal("runNext");
			ordTimezone = reader.GetOrdinal("timezone");
			ordRunCulture = reader.GetOrdinal("runCulture");
			// Assigned after the other base columns, so a missing base column leaves the sentinel
			// at -1 and the lookup is retried on the next row.
			ordScheduleId = reader.GetOrdinal("scheduleId");
			if (IsArrow) // if called from AutoTag, not read from database (left null)
			{
				ordSiteUrl = reader.GetOrdinal("tSiteUrl");
				ordSystem = reader.GetOrdinal("system");
				ordDataProfileGuid = reader.GetOrdinal("dspGuid");
				ordIsRptAsm = reader.GetOrdinal("isRptAsm");
				ordSaveSiteUrl = reader.GetOrdinal("saveSiteUrl");
			}
		}

		/// <summary>
		/// Create a connection to the database that is schedules are stored in.
		/// </summary>
		/// <returns>the connection</returns>
		public static WrConnection CreateConnection()
		{
			try
			{
				// The flag picks which named connection string is looked up in the application
				// configuration.
				string conName = IsArrow ? "Arrow" : "AutoTag";

				ConnectionStringSettings configSettings = System.Configuration.ConfigurationManager.ConnectionStrings[conName];
				// A configured entry wins: WrConnection is then built from the name alone, and the
				// provider and string in OptionsServer are not consulted.
				if (configSettings != null)
				{
					return new WrConnection(conName);
				}
				// Fallback when the configuration has no entry: the provider invariant name and
				// the connection string both come from OptionsServer.
				DbProviderFactory factory = DbProviderFactories.GetFactory(OptionsServer.DbProvider);
				WrConnection con = new WrConnection(factory);
				con.ConnectionString = OptionsServer.DbConnStr;
				return con;
			}
			catch (Exception e)
			{
				// Any failure while building the connection is audited as a warning and then
				// rethrown unchanged, so callers still see the original exception and stack.
				Auditor.LogWarn(EventWrapper.EVENT_SOURCE.AUTO_TAG_SERVER, Auditor.MODULE.DATASOURCE,
					Auditor.OPERATION.INIT, string.Format(GlobalStrings.ScheduleManager_schdMgrCantOpen, e.Message));
				throw;
			}
		}

		/**
     * Test to see if the option settings allow us to connect to the database that holds the schedule.  This is called
     * before we enable a daemon, so we do not enable that daemon if it cannot connect.
	 * @param useDefaults true to use the defaults if not in the option string (used by options page).
	 * @return what is wrong or null if we can connect.  An error can mean that we actually cannot connect or it
	 * can mean that it could not find any drivers in the driver directory (which logically means we cannot connect).
	 */

		public static string CanCreateConnection(bool useDefaults)
		{
			// Every error path returns a message rather than throwing. The explicit checks return
			// specific messages, and any exception, such as a failed Open or an unknown provider,
			// is caught below and formatted with genError.
			try
			{
				string conName = IsArrow ? "Arrow" : "AutoTag";

				ConnectionStringSettings configSettings = System.Configuration.ConfigurationManager.ConnectionStrings[conName];
				// When the configuration has an entry, its provider name and connection string are
				// tried directly with a real Open and Close. useDefaults has no effect on this
				// path.
				if (configSettings != null)
				{
					DbProviderFactory factory = DbProviderFactories.GetFactory(configSettings.ProviderName);
					using (DbConnection conn = factory.CreateConnection())
					{
						// DbProviderFactory.CreateConnection can return null for a provider that
						// does not support it; that case is reported here as a plain message.
						if (conn == null)
							return "Could not connect";
						conn.ConnectionString = configSettings.ConnectionString;
						conn.Open();
						// Open normally throws on failure. This state check is a second guard, and
						// its message includes the connection string.
						if (conn.State != ConnectionState.Open)
						{
							Trap.trap();
							return string.Format(GlobalStrings.ScheduleManager_schdMgrCantFind, configSettings.ConnectionString);
						}

						conn.Close();
					}
					return null;
				}
				// With IsArrow set and no configured entry there is no fallback: the method
				// reports the missing connection string without touching the registry.
				if (conName.Equals("Arrow"))
					return GlobalStrings.ScheduleManager_missingArrowConnectionStr;

				// Otherwise the settings come from a key under the current user's registry hive. A
				// missing key is reported together with the key path.
				using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(@"Software\Windward Studios\Auto Tag\Arrow"))
				{
					if (subKey == null)
					{
						Trap.trap();
						return string.Format(GlobalStrings.ScheduleManager_schdMgrNoRegEntry, @"Software\Windward Studios\Auto Tag\Arrow");
					}

					// With useDefaults true, a missing provider-name value falls back to the
					// SqlClient provider. With false it falls back to an empty string, which the
					// next check turns into a missing-value message.
					string name = subKey.GetValue("provider-name", useDefaults ? "System.Data.SqlClient" : "") as string;
					if (string.IsNullOrEmpty(name))
						return string.Format(GlobalStrings.ScheduleManager_schdMgrNoRegKey, @"Software\Windward Studios\Auto Tag\Arrow",
							"provider-name");
					// GetFactory throws for an unregistered provider name; that exception lands in
					// the catch below and becomes a genError message.
					DbProviderFactory factory = DbProviderFactories.GetFactory(name);
					using (DbConnection conn = factory.CreateConnection())
					{
						// The variable name is reused to hold the connection string. With
						// useDefaults true, a missing value falls back to a built-in local
						// default.
						name = subKey.GetValue("connection-string",
							useDefaults
								? @"Data Source=localhost\sqlexpress;Initial Catalog=AutoTag;Integrated Security=True"
								: "") as string;
						if (string.IsNullOrEmpty(name))
							return string.Format(GlobalStrings.ScheduleManager_schdMgrNoRegKey, @"Software\Windward Studios\Auto Tag\Arrow",
								"connection-string");
						if (conn == null)
							return "Could not connect";
						conn.ConnectionString = name;
						conn.Open();
						if (conn.State != ConnectionState.Open)
						{
							Trap.trap();
							return string.Format(GlobalStrings.ScheduleManager_schdMgrCantFind, name);
						}

						conn.Close();
					}
					return null;
				}
			}
			catch (Exception e)
			{
				// Only the exception message is kept in the returned text; the stack trace is not.
				return string.Format(GlobalStrings.genError, e.Message);
			}
		}

		/**
	 * find a schedule by its ID
	 *
	 * @param id (required) the schedule ID
	 *
	 * @return the schedule item with the specified ID (null if ID is not valid)
	 */
		public ScheduleItem FindById(long id)
		{
			// One connection and one read-committed transaction per call. The row read and the
			// variable read share them, so both are committed or rolled back together.
			using (IDbConnection conn = CreateConnection())
			{
				conn.Open();
				using (IDbTransaction txn = conn.BeginTransaction(IsolationLevel.ReadCommitted))
				{
					using (WrCommand cmd = (WrCommand) conn.CreateCommand())
					{
						try
						{
							cmd.Transaction = txn;
							cmd.CommandText = "select * from Schedule where scheduleId = ?";
							// Parameters are positional: index 0 fills the single ? placeholder.
							cmd.Set(0, id);
							ScheduleItem item;
							using (WrDataReader reader = cmd.WrExecuteReader())
							{
								// An unmatched id is not an error: the method still commits and
								// returns null.
								if (!reader.Read())
								{
									if (log.IsDebugEnabled)
										log.Debug("FindById(" + (object) id + ") = null");
									item = null;
								}
								else
								{
									item = BuildScheduleItemFromResultSet(reader);
									// The reader is closed before ReadMapVars issues its own
									// command on this connection, so the connection has no open
									// reader when the second query runs.
									reader.Close();
									cmd.Dispose();
									ReadMapVars(conn, txn, item);
								}
							}
							// Reached for both the found and the not-found case; committing a
							// read-only transaction just ends it.
							txn.Commit();
							if (log.IsDebugEnabled)
								log.Debug("FindById(" + (object) id + ") successful");
							return item;
						}
						catch (Exception e)
						{
							txn.Rollback();
							if (log.IsWarnEnabled)
								log.Warn("FindById(" + (object) id + ") failed", e);
							throw;
						}
					}
				}
			}
		}

		/**
	 * find all schedules
	 *
	 * @return a list of all schedule items
	 */
		public ScheduleItemCollection FindAll()
		{
			using (IDbConnection conn = CreateConnection())
			{
				conn.Open();
				using (IDbTransaction txn = conn.BeginTransaction(IsolationLevel.ReadCommitted))
				{
					using (WrCommand cmd = (WrCommand) conn.CreateCommand())
					{
						try
						{
							// Items are collected in full before any variables are read, because
							// the variable queries need the Schedule reader closed first. This
							// costs one extra query per schedule.
							ScheduleItemCollection coll = new ScheduleItemCollection();
							cmd.Transaction = txn;
							// Ordering by scheduleId gives a stable order, lowest id first. An
							// empty table returns an empty collection, not null.
							cmd.CommandText = "select * from Schedule order by scheduleId";
							using (WrDataReader reader = cmd.WrExecuteReader())
							{
								while (reader.Read())
								{
									ScheduleItem item = BuildScheduleItemFromResultSet(reader);
									if (item != null)
										coll.Add(item);
								}
							}
							cmd.Dispose();
							foreach (ScheduleItem item in coll)
								ReadMapVars(conn, txn, item);
							txn.Commit();
							if (log.IsDebugEnabled)
								log.Debug("FindAll() Count = " + coll.Count);
							return coll;
						}
						catch (Exception e)
						{
							txn.Rollback();
							log.Error("FindAll() failed", e);
							throw;
						}
					}
				}
			}
		}

		/**
         * This is called to check for a new Schedule item that should be run.
         *
         * @return the schedule item that is the next one due to be run
         */

		public ScheduleItem FindNext()
		{
			using (IDbConnection conn = CreateConnection())
			{
				conn.Open();
				using (IDbTransaction txn = conn.BeginTransaction(IsolationLevel.ReadCommitted))
				{
					using (WrCommand cmd = (WrCommand) conn.CreateCommand())
					{
						try
						{
							cmd.Transaction = txn;
							// The earliest runNext wins, and ties go to the lowest scheduleId;
							// only the first row is used. There is no date filter, so a schedule
							// whose runNext is still in the future is returned too.
							cmd.CommandText = "select * from Schedule order by runNext, scheduleId limit 1";
							ScheduleItem item;
							using (WrDataReader reader = cmd.WrExecuteReader())
							{
								if (!reader.Read())
								{
									if (log.IsDebugEnabled)
										log.Debug("FindNext() = null");
									// An empty Schedule table yields null.
									item = null;
								}
								else
								{
									item = BuildScheduleItemFromResultSet(reader);
									reader.Close();
									cmd.Dispose();
									ReadMapVars(conn, txn, item);
									if (log.IsDebugEnabled)
										log.Debug("FindNext() = " + item.Id);
								}
							}
							txn.Commit();
							return item;
						}
						catch (Exception e)
						{
							txn.Rollback();
							if (log.IsWarnEnabled)
								log.Warn("FindNext() failed", e);
							throw;
						}
					}
				}
			}
		}

		/**
        	* This is called to find all the schedule items that are ready to be run (ie the runNext date is past.)
        	*
        	* @return the collection of scheduleItem that is due to be sent to the driver.
        	*/
		public ScheduleItemCollection FindAllScheduleDue()
		{
			using (IDbConnection conn = CreateConnection())
			{
				conn.Open();
				using (IDbTransaction txn = conn.BeginTransaction(IsolationLevel.ReadCommitted))
				{
					using (WrCommand cmd = (WrCommand) conn.CreateCommand())
					{
						try
						{
							ScheduleItemCollection coll = new ScheduleItemCollection();
							cmd.Transaction = txn;
							//Schedule base must be sorted with the ones to run first (never run then oldest first), so we do
							//runs in the proper order.
							cmd.CommandText = "select * from Schedule where runNext <= ? order by runNext, scheduleId";
							// The cutoff is the current UTC time, matching runNext being read back
							// as UTC in BuildScheduleItemFromResultSet. For example, with now at
							// 09:05 UTC, a row due at 09:00 is returned and one due at 09:10 is
							// not.
							cmd.Set(0, DateTime.UtcNow);
							using (WrDataReader reader = cmd.WrExecuteReader())
							{
								while (reader.Read())
								{
									ScheduleItem item = BuildScheduleItemFromResultSet(reader);
									if (item != null)
										coll.Add(item);
								}
							}
							cmd.Dispose();
							// Variables are read only after the reader has been released, as in
							// FindAll.
							foreach (ScheduleItem item in coll)
								ReadMapVars(conn, txn, item);
							txn.Commit();
							if (log.IsDebugEnabled)
								log.Debug("FindAllLocal() Count = " + coll.Count);
							return coll;
						}
						catch (Exception e)
						{
							txn.Rollback();
							log.Error("FindAllGlobal() failed", e);
							throw;
						}
					}
				}
			}
		}

		/// <summary>
		/// Create a new schedule item from the current resultset.  The result set is positioned at the schedule item; this
		/// routine is called for each of the result sets.
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		private static ScheduleItem BuildScheduleItemFromResultSet(WrDataReader reader)
		{
			// Ordinals are resolved from the first row ever passed here and reused for every later
			// row, across all the find methods.
			GetOrdinals(reader);
			// repeatType is stored as a byte and cast straight to the enum. It picks which period
			// subclass is built and how the shared runCycle, runPeriod, runDay, runWeek and
			// runWeekday columns are interpreted.
			SchedulePeriod.REPEAT repeat = (SchedulePeriod.REPEAT) reader.GetByte(ordRepeatType);
			SchedulePeriod period;
			switch (repeat)
			{
				case SchedulePeriod.REPEAT.DAILY:
					// Daily uses only runCycle and runPeriod; runDay, runWeek and runWeekday are
					// ignored.
					period = new ScheduleDaily((ScheduleDaily.CYCLE) reader.GetByte(ordRunCycle), reader.GetByte(ordRunPeriod));
					break;
				case SchedulePeriod.REPEAT.WEEKLY:
					// Weekly passes runPeriod first and reads runCycle as the DAYS value, the
					// reverse of the daily argument order. Insert and Update write Days into
					// runCycle to match.
					period = new ScheduleWeekly(reader.GetByte(ordRunPeriod), (ScheduleWeekly.DAYS) reader.GetByte(ordRunCycle));
					break;
				case SchedulePeriod.REPEAT.MONTHLY:
					period = new ScheduleMonthly((ScheduleMonth.CYCLE) reader.GetByte(ordRunCycle), reader.GetByte(ordRunDay),
						(ScheduleMonth.WEEK) reader.GetByte(ordRunWeek), (ScheduleMonth.WEEKDAY) reader.GetByte(ordRunWeekday),
						reader.GetByte(ordRunPeriod));
					break;
				case SchedulePeriod.REPEAT.YEARLY:
					// For yearly schedules runPeriod carries the MONTH, not a period count. Insert
					// and Update write Month into that same column.
					period = new ScheduleYearly((ScheduleMonth.CYCLE) reader.GetByte(ordRunCycle), reader.GetByte(ordRunDay),
						(ScheduleYearly.MONTH) reader.GetByte(ordRunPeriod),
						(ScheduleMonth.WEEK) reader.GetByte(ordRunWeek), (ScheduleMonth.WEEKDAY) reader.GetByte(ordRunWeekday));
					break;
				default:
					// A byte outside the four known repeat types stops the row from being read.
					// The exception aborts the surrounding find, which then rolls back.
					throw new ArgumentOutOfRangeException("unknown type: " + repeat);
			}

			// The stored timezone id is trimmed before lookup. An id the system does not know
			// makes FindSystemTimeZoneById throw.
			period.RunZone = TimeZoneInfo.FindSystemTimeZoneById(reader.GetString(ordTimezone).Trim());
			// the value from SQL Server is only down to the millisecond and has no timezone
			period.RunTime =
				new DateTime(reader.GetDateTime(ordRunTime).Ticks, DateTimeKind.Local);

			// Nullable columns map to defaults: description, saveFolder, emailTo and runResult
			// become null, and saveNum becomes 0. A null runLast becomes DateTime.MinValue, which
			// Insert and Update write back as null.
			ScheduleItem item = new ScheduleItem(
				reader.GetInt64(ordScheduleId),
				reader.GetString(ordTitle),
				reader[ordDescription] == DBNull.Value ? null : reader.GetString(ordDescription),
				reader.GetString(ordTemplateFilename),
				(Report.REPORT_TYPE) reader.GetByte(ordReportFormat),
				period,
				reader[ordSaveFolder] == DBNull.Value ? null : reader.GetString(ordSaveFolder),
				reader[ordSaveNum] == DBNull.Value ? 0 : reader.GetInt32(ordSaveNum),
				reader[ordEmailTo] == DBNull.Value ? null : reader.GetString(ordEmailTo),
				reader.GetTimestamp(ordRevStamp),
				reader[ordRunLast] == DBNull.Value
					? DateTime.MinValue
					: new DateTime(reader.GetDateTime(ordRunLast).Ticks, DateTimeKind.Utc),
				reader[ordRunResult] == DBNull.Value ? null : reader.GetString(ordRunResult),
				// the value from SQL Server is only down to the millisecond and has no timezone
				new DateTime(reader.GetDateTime(ordRunNext).Ticks, DateTimeKind.Utc));
			// An empty or blank runCulture falls back to the current UI culture of the reading
			// thread. Otherwise the stored tag builds the CultureInfo; Insert and Update save it
			// as IetfLanguageTag.
			string culture = reader.GetString(ordRunCulture).Trim();
			period.Culture = culture.Length > 0 ? new CultureInfo(culture) : CultureInfo.CurrentUICulture;
			if (IsArrow)
			// if called from AutoTag, not read from database (left null)
			{
				item.SiteUrl = reader.GetString(ordSiteUrl);
				item.System = reader.GetString(ordSystem);
				item.DataProfileGuid = reader.GetString(ordDataProfileGuid);
				// isRptAsm is stored as text and parsed with bool.Parse, matching the invariant
				// ToString written by SetArrowColumns. Any other text throws FormatException.
				item.IsRptAsm = bool.Parse(reader.GetString(ordIsRptAsm));
				item.SaveSiteUrl = reader.GetString(ordSaveSiteUrl);
			}
			// The conditions passed here flag three cases: a RunTime that is not Local, a RunLast
			// other than the MinValue placeholder that is not UTC, and a RunNext that is not UTC
			// unless its date is the MaxValue date. Insert and Update start with the same three
			// checks.
			Trap.trap(item.Period.RunTime.Kind != DateTimeKind.Local);
			Trap.trap(item.RunLast.Date != DateTime.MinValue.Date && item.RunLast.Kind != DateTimeKind.Utc);
			Trap.trap(item.RunNext.Kind != DateTimeKind.Utc && item.RunNext.Date != DateTime.MaxValue.Date);

			return item;
		}

		/// <summary>
		/// Read the map vars from the database.
		/// </summary>
		/// <param name="conn">connection </param>
		/// <param name="txn">transaction</param>
		/// <param name="item">item we are building variables for</param>
		private static void ReadMapVars(IDbConnection conn, IDbTransaction txn, ScheduleItem item)
		{
			using (WrCommand cmd = (WrCommand) conn.CreateCommand())
			{
				cmd.Transaction = txn;
				// Variables come back sorted by name and are appended to item.Variables in that
				// order.
				cmd.CommandText = "select * from ScheduleVars where scheduleId = ? order by varName";
				cmd.Set(0, item.Id);
				using (IDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						// Ordinals are cached on the first variable row. With no variable rows
						// this call never happens.
						GetVarOrdinals(reader);
						object val = null;
						// One value column is expected per row. The first non-null column, in the
						// order text, long, date, double, wins, so a row with both varText and
						// varLong set yields the text. Numbers come back widened: an int written
						// by InsertVarItems reads back as a long, and a float as a double.
						if (!reader.IsDBNull(ordVarText))
							val = reader.GetString(ordVarText);
						else if (!reader.IsDBNull(ordVarLong))
							val = reader.GetInt64(ordVarLong);
						else if (!reader.IsDBNull(ordVarDate))
							val = reader.GetDateTime(ordVarDate);
						else if (!reader.IsDBNull(ordVarDouble))
							val = reader.GetDouble(ordVarDouble);

						// The scheduleId stored on the variable row is used rather than item.Id;
						// the two match because the query filtered on it.
						ScheduleVarItem mvi = new ScheduleVarItem(reader.GetInt64(ordVarScheduleId), reader.GetString(ordVarName),
							val, (ScheduleVarItem.CAL_OFFSET) reader.GetByte(ordVarCalOffset));
						// All four value columns may be null only for a calendar-offset variable.
						// A FIXED variable with no value fails the whole read, and the surrounding
						// find rolls back.
						if (val == null && mvi.CalOffset == ScheduleVarItem.CAL_OFFSET.FIXED)
							throw new ApplicationException(string.Format(
								"Variable in schedule {0} has a null value, not a calendar offset",
								item.Id));
						item.Variables.Add(mvi);
					}
				}
			}
		}

		/// <summary>
		/// Set the Arrow columns (tSiteUrl, system, dspGuid, isRptAsm, saveSiteUrl) as parameters 19 to 23.
		/// </summary>
		private static void SetArrowColumns(WrCommand cmd, ScheduleItem item)
		{
			// Indexes 19 to 23 follow the 19 base parameters 0 to 18. They must keep the order of
			// the five column names that Insert and Update append to their SQL.
			cmd.Set(19, item.SiteUrl);
			cmd.Set(20, item.System);
			cmd.Set(21, item.DataProfileGuid);
			// bool.ToString always yields True or False, the text bool.Parse accepts when the row
			// is read back.
			cmd.Set(22, item.IsRptAsm.ToString(CultureInfo.InvariantCulture));
			cmd.Set(23, item.SaveSiteUrl);
		}

		/// <summary>
		/// Insert the schedule item into the database.  The revStamp is ignored and set appropriately as part of the add.
		/// </summary>
		/// <param name="item">item to add</param>
		public void Insert(ScheduleItem item)
		{
			Trap.trap(item.Period.RunTime.Kind != DateTimeKind.Local);
			Trap.trap(item.RunLast.Date != DateTime.MinValue.Date && item.RunLast.Kind != DateTimeKind.Utc);
			Trap.trap(item.RunNext.Kind != DateTimeKind.Utc && item.RunNext.Date != DateTime.MaxValue.Date);
			if (log.IsDebugEnabled)
				log.Debug("Insert: " + item);

			using (IDbConnection conn = CreateConnection())
			{
				conn.Open();
				using (IDbTransaction txn = conn.BeginTransaction(IsolationLevel.ReadCommitted))
				{
					try
					{
						long id;
						using (WrCommand cmd = (WrCommand) conn.CreateCommand())
						{
							// The column list and the placeholder list are extended together, and
							// only when IsArrow is true, giving 19 or 24 parameters.
							string s = "";
							string v = "";
							if (IsArrow)
							{
								s = ", tSiteUrl, system, dspGuid, isRptAsm, saveSiteUrl";
								v = ", ?, ?, ?, ?, ?";
							}
							cmd.Transaction = txn;
							// revStamp and scheduleId are left out of the column list, so the
							// database supplies both; the item's own Timestamp is ignored here.
							cmd.CommandText =
								"insert into Schedule (sTitle, sDescription, templateFileName, reportFormat, runTime, repeatType, " +
								"runCycle, runPeriod, runDay, runWeek, runWeekday, saveFolder, saveNum, emailTo, runLast, runResult, " +
								"runNext, timezone, runCulture" + s + ") VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?" +
								v + ")";

							// Parameter positions 0 to 18 follow the column list order exactly.
							// Moving a column means renumbering every Set after it.
							cmd.Set(0, item.Title);
							cmd.Set(1, item.Description);
							cmd.Set(2, item.TemplateFileName);
							cmd.Set(3, (byte) item.Format);
							Trap.trap(item.Period.RunTime.Kind != DateTimeKind.Local);
							cmd.Set(4, item.Period.RunTime);
							cmd.Set(5, (byte) item.Period.RepeatType);
							// The switch mirrors BuildScheduleItemFromResultSet: runCycle gets
							// Cycle or Days, and runPeriod gets Period or, for yearly, Month.
							// Daily and weekly rows write null into runDay, runWeek and
							// runWeekday.
							switch (item.Period.RepeatType)
							{
								case SchedulePeriod.REPEAT.DAILY:
									ScheduleDaily sd = (ScheduleDaily) item.Period;
									cmd.Set(6, (byte) sd.Cycle);
									cmd.Set(7, (byte) sd.Period);
									cmd.Set(8, null);
									cmd.Set(9, null);
									cmd.Set(10, null);
									break;
								case SchedulePeriod.REPEAT.WEEKLY:
									ScheduleWeekly sw = (ScheduleWeekly) item.Period;
									cmd.Set(6, (byte) sw.Days);
									cmd.Set(7, (byte) sw.Period);
									cmd.Set(8, null);
									cmd.Set(9, null);
									cmd.Set(10, null);
									break;
								case SchedulePeriod.REPEAT.MONTHLY:
									ScheduleMonthly sm = (ScheduleMonthly) item.Period;
									cmd.Set(6, (byte) sm.Cycle);
									cmd.Set(7, (byte) sm.Period);
									cmd.Set(8, (byte) sm.Day);
									cmd.Set(9, (byte) sm.Week);
									cmd.Set(10, (byte) sm.Weekday);
									break;
								case SchedulePeriod.REPEAT.YEARLY:
									ScheduleYearly sy = (ScheduleYearly) item.Period;
									cmd.Set(6, (byte) sy.Cycle);
									cmd.Set(7, (byte) sy.Month);
									cmd.Set(8, (byte) sy.Day);
									cmd.Set(9, (byte) sy.Week);
									cmd.Set(10, (byte) sy.Weekday);
									break;
							}
							cmd.Set(11, item.SaveFolder);
							// A SaveNum of zero or less is stored as null, which reads back as 0;
							// for example, -1 round-trips to 0.
							if (item.SaveNum > 0)
								cmd.Set(12, item.SaveNum);
							else
								cmd.Set(12, null);
							cmd.Set(13, item.EmailTo);
							// DateTime.MinValue marks a schedule that has never run and is stored
							// as null; reading the null gives MinValue again.
							if (item.RunLast == DateTime.MinValue)
								cmd.Set(14, null);
							else
							{
								Trap.trap(item.RunLast.Kind != DateTimeKind.Utc);
								cmd.Set(14, item.RunLast);
							}
							cmd.Set(15, item.RunResult);
							Trap.trap(item.RunNext.Kind != DateTimeKind.Utc);
							cmd.Set(16, item.RunNext);
							// The zone is stored by its system id and the culture by its IETF tag,
							// the forms BuildScheduleItemFromResultSet turns back into objects.
							cmd.Set(17, item.Period.RunZone.Id);
							cmd.Set(18, item.Period.Culture.IetfLanguageTag);
							if (IsArrow) // if called from AutoTag, not read from database (left null)
								SetArrowColumns(cmd, item);

							// ExecuteInsert returns the generated scheduleId. It is set on the
							// item before the variables go in, so each variable row can carry it.
							id = cmd.ExecuteInsert("scheduleId");
							item.setId(id);
						}
						// Variables are written in the same transaction, so a failure in any
						// variable insert also removes the new Schedule row through the rollback
						// below.
						InsertVarItems(item, conn, txn, id);
						txn.Commit();
						if (log.IsDebugEnabled)
							log.Debug("Insert(" + item.Title + ") = " + id);
					}
					catch (Exception e)
					{
						txn.Rollback();
						// Failures are both audited and logged, then rethrown to the caller.
						Auditor.LogWarn(EventWrapper.EVENT_SOURCE.AUTO_TAG_SERVER, Auditor.MODULE.EVENT,
							Auditor.OPERATION.CREATE, string.Format("Insert({0}) failed\nError: {1}", item.Title, e.Message));
						log.Error("Insert(" + item.Title + ") failed", e);
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Update the data in the db from the item passed in.
		/// </summary>
		/// <param name="item">the item with what we want to change - it must have an ID equal to the record we want to change.</param>
		/// <returns>the new revision stamp</returns>
		public long Update(ScheduleItem item)
		{
			if (log.IsDebugEnabled)
				log.Debug("Update: " + item);
			Trap.trap(item.Period.RunTime.Kind != DateTimeKind.Local);
			Trap.trap(item.RunLast.Date != DateTime.MinValue.Date && item.RunLast.Kind != DateTimeKind.Utc);
			Trap.trap(item.RunNext.Kind != DateTimeKind.Utc && item.RunNext.Date != DateTime.MaxValue.Date);

			using (IDbConnection conn = CreateConnection())
			{
				conn.Open();
				using (IDbTransaction txn = conn.BeginTransaction(IsolationLevel.ReadCommitted))
				{
					try
					{
						// Optimistic concurrency check: the row's current revStamp must equal the
						// Timestamp the item was read with. A missing row throws
						// DeletedDataException and a different stamp throws ExpiredDataException,
						// both before anything is written.
						using (WrCommand cmd2 = (WrCommand) conn.CreateCommand())
						{
							cmd2.Transaction = txn;
							cmd2.CommandText = "select revStamp from Schedule where scheduleId = ?";
							cmd2.Set(0, item.Id);
							using (WrDataReader reader2 = cmd2.WrExecuteReader())
							{
								if (!reader2.Read())
									throw new DeletedDataException("Schedule " + item.Id + " is deleted. Cannot be updated");
								long ts2 = reader2.GetTimestamp(0);
								if (ts2 != item.Timestamp)
									throw new ExpiredDataException("Schedule " + item.Id + " was updated after read. Cannot be updated");
							}
						}
						// version checks out, now update.
						long newstamp;
						using (WrCommand cmd = (WrCommand) conn.CreateCommand())
						{
							// The five IsArrow assignments sit before the where clause, so the id
							// parameter moves from index 19 to 24 when they are present.
							string s = "";
							if (IsArrow)
								s = ", tSiteUrl=?, system=?, dspGuid=?, isRptAsm=?, saveSiteUrl=?";
							cmd.Transaction = txn;
							cmd.CommandText =
								"update Schedule " +
								"set sTitle=?, sDescription=?, templateFileName=?, reportFormat=?, runTime=?, repeatType=?, " +
								"runCycle=?, runPeriod=?, runDay=?, runWeek=?, runWeekday=?, saveFolder=?, saveNum=?, emailTo=?, runLast=?, runResult=?, " +
								"runNext=?, timezone=?, runCulture=?" + s + " " +
								"where scheduleId=?";
							cmd.Set(0, item.Title);
							cmd.Set(1, item.Description);
							cmd.Set(2, item.TemplateFileName);
							cmd.Set(3, (byte) item.Format);
							Trap.trap(item.Period.RunTime.Kind != DateTimeKind.Local);
							cmd.Set(4, item.Period.RunTime);
							cmd.Set(5, (byte) item.Period.RepeatType);
							// Same column mapping as Insert. The two switches must stay in step
							// with each other and with BuildScheduleItemFromResultSet.
							switch (item.Period.RepeatType)
							{
								case SchedulePeriod.REPEAT.DAILY:
									ScheduleDaily sd = (ScheduleDaily) item.Period;
									cmd.Set(6, (byte) sd.Cycle);
									cmd.Set(7, (byte) sd.Period);
									cmd.Set(8, null);
									cmd.Set(9, null);
									cmd.Set(10, null);
									break;
								case SchedulePeriod.REPEAT.WEEKLY:
									ScheduleWeekly sw = (ScheduleWeekly) item.Period;
									cmd.Set(6, (byte) sw.Days);
									cmd.Set(7, (byte) sw.Period);
									cmd.Set(8, null);
									cmd.Set(9, null);
									cmd.Set(10, null);
									break;
								case SchedulePeriod.REPEAT.MONTHLY:
									ScheduleMonthly sm = (ScheduleMonthly) item.Period;
									cmd.Set(6, (byte) sm.Cycle);
									cmd.Set(7, (byte) sm.Period);
									cmd.Set(8, (byte) sm.Day);
									cmd.Set(9, (byte) sm.Week);
									cmd.Set(10, (byte) sm.Weekday);
									break;
								case SchedulePeriod.REPEAT.YEARLY:
									ScheduleYearly sy = (ScheduleYearly) item.Period;
									cmd.Set(6, (byte) sy.Cycle);
									cmd.Set(7, (byte) sy.Month);
									cmd.Set(8, (byte) sy.Day);
									cmd.Set(9, (byte) sy.Week);
									cmd.Set(10, (byte) sy.Weekday);
									break;
							}
							cmd.Set(11, item.SaveFolder);
							if (item.SaveNum > 0)
								cmd.Set(12, item.SaveNum);
							else
								cmd.Set(12, null);
							cmd.Set(13, item.EmailTo);
							if (item.RunLast == DateTime.MinValue)
								cmd.Set(14, null);
							else
							{
								Trap.trap(item.RunLast.Kind != DateTimeKind.Utc);
								cmd.Set(14, item.RunLast);
							}
							cmd.Set(15, item.RunResult);
							Trap.trap(item.RunNext.Kind != DateTimeKind.Utc);
							cmd.Set(16, item.RunNext);
							cmd.Set(17, item.Period.RunZone.Id);
							cmd.Set(18, item.Period.Culture.IetfLanguageTag);
							// Example: without IsArrow the parameters are 0 to 18, with the id at
							// 19. With IsArrow, 19 to 23 are the extra columns and the id moves to
							// 24.
							int ndxId = 19;
							if (IsArrow) // if called from AutoTag, not read from database (left null)
							{
								SetArrowColumns(cmd, item);
								ndxId = 24;
							}
							cmd.Set(ndxId, item.Id);
							cmd.ExecuteNonQuery();
						}
						// The stamp is read back after the update so the caller gets the value the
						// database now holds for the row. The item's own Timestamp is not changed
						// here, so the caller must use the returned value for any further Update.
						using (WrCommand cmd = (WrCommand) conn.CreateCommand())
						{
							cmd.Transaction = txn;
							cmd.CommandText = "select revStamp from Schedule where scheduleId = ?";
							cmd.Set(0, item.Id);
							using (WrDataReader reader = cmd.WrExecuteReader())
							{
								reader.Read();
								newstamp = reader.GetTimestamp(0);
							}
						}
						// remove all variables and then add
						using (WrCommand cmd = (WrCommand) conn.CreateCommand())
						{
							cmd.Transaction = txn;
							cmd.CommandText = "delete from ScheduleVars where scheduleId = ?";
							cmd.Set(0, item.Id);
							cmd.ExecuteNonQuery();
						}
						InsertVarItems(item, conn, txn, item.Id);
						txn.Commit();
						if (log.IsDebugEnabled)
							log.Debug("Update(" + item.Id + ", " + item.Title + ") successful");
						return newstamp;
					}
					catch (Exception e)
					{
						txn.Rollback();
						Auditor.LogWarn(EventWrapper.EVENT_SOURCE.AUTO_TAG_SERVER, Auditor.MODULE.EVENT,
							Auditor.OPERATION.UPDATE, string.Format("Update({0}) failed\nError: {1}", item.Id, e.Message));
						log.Error(string.Format("Update({0}) failed", item.Id), e);
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Writes one ScheduleVars row per variable, choosing the value column by the runtime type
		/// of Value. The caller owns the connection and transaction, and nothing is committed here.
		/// </summary>
		private static void InsertVarItems(ScheduleItem item, IDbConnection conn, IDbTransaction txn, long id)
		{
			// add in the new variables
			foreach (ScheduleVarItem var in item.Variables)
			{
				using (WrCommand cmd = (WrCommand) conn.CreateCommand())
				{
					cmd.Transaction = txn;
					// The date column takes any DateTime value, and also a null value on a
					// non-FIXED calendar offset. Only FIXED variables keep their date. For
					// calendar offsets varDate is written as null and the offset byte alone
					// carries the meaning, so a DateTime on a non-FIXED variable is not stored.
					if ((var.Value is DateTime) || (var.CalOffset != ScheduleVarItem.CAL_OFFSET.FIXED && var.Value == null))
					{
						cmd.CommandText = "insert into ScheduleVars (scheduleId, varName, varDate, calOffset) VALUES (?, ?, ?, ?)";
						cmd.Set(0, id);
						cmd.Set(1, var.Name);
						cmd.Set(2, var.CalOffset == ScheduleVarItem.CAL_OFFSET.FIXED ? var.Value : null);
						cmd.Set(3, (byte) var.CalOffset);
					}
					else if (var.Value is string)
					{
						cmd.CommandText = "insert into ScheduleVars (scheduleId, varName, varText, calOffset) VALUES (?, ?, ?, ?)";
						cmd.Set(0, id);
						cmd.Set(1, var.Name);
						cmd.Set(2, var.Value);
						// Non-date variables always store calOffset as 0.
						cmd.Set(3, (byte) 0);
					}
					else if (var.Value is float || var.Value is double || var.Value is decimal)
					{
						// float, double and decimal values all go into varDouble and are read back
						// as double.
						cmd.CommandText = "insert into ScheduleVars (scheduleId, varName, varDouble, calOffset) VALUES (?, ?, ?, ?)";
						cmd.Set(0, id);
						cmd.Set(1, var.Name);
						cmd.Set(2, var.Value);
						cmd.Set(3, (byte) 0);
					}
					else if (var.Value is bool || var.Value is byte || var.Value is sbyte || var.Value is char || var.Value is int ||
							 var.Value is uint || var.Value is long || var.Value is ulong || var.Value is short || var.Value is ushort)
					{
						Trap.trap(var.Value is bool);
						Trap.trap(var.Value is byte);
						Trap.trap(var.Value is sbyte);
						Trap.trap(var.Value is char);
						Trap.trap(var.Value is uint);
						Trap.trap(var.Value is ulong);
						Trap.trap(var.Value is short);
						Trap.trap(var.Value is ushort);

						// Every integral type, bool and char included, goes into varLong and reads
						// back as a long; for example, an int 42 returns as 42L.
						cmd.CommandText = "insert into ScheduleVars (scheduleId, varName, varLong, calOffset) VALUES (?, ?, ?, ?)";
						cmd.Set(0, id);
						cmd.Set(1, var.Name);
						cmd.Set(2, var.Value);
						cmd.Set(3, (byte) 0);
					}
					else
					{
						Trap.trap();
						// Any other type is stored as its ToString text, and a null value becomes
						// an empty string. Trace: a FIXED variable with a null Value fails every
						// test above, is stored as empty text, and reads back as an empty string
						// rather than null, so ReadMapVars does not reject it.
						cmd.CommandText = "insert into ScheduleVars (scheduleId, varName, varText, calOffset) VALUES (?, ?, ?, ?)";
						cmd.Set(0, id);
						cmd.Set(1, var.Name);
						cmd.Set(2, (var.Value == null ? "" : var.Value.ToString()));
						cmd.Set(3, (byte) 0);
					}
					cmd.ExecuteNonQuery();
					// Each variable records the schedule id once its row has been written.
					var.ScheduleId = id;
				}
			}
		}

		/**
	 * delete a schedule
	 *
	 * @param id the schedule id to delete.
	 *
	 * @return the number of records deleted
	 */

		public int Delete(long id)
		{
			if (log.IsDebugEnabled)
				log.Debug("Delete: " + id);
			using (IDbConnection conn = CreateConnection())
			{
				conn.Open();
				using (IDbTransaction txn = conn.BeginTransaction(IsolationLevel.ReadCommitted))
				{
					try
					{
						//delete ScheduleRun item
						using (WrCommand cmd2 = (WrCommand) conn.CreateCommand())
						{
							cmd2.Transaction = txn;
							cmd2.CommandText = "delete from ScheduleRun where scheduleId = ?";
							cmd2.Set(0, id);
							cmd2.ExecuteNonQuery();
						}

						//delete ScheduleVars item
						using (WrCommand cmd1 = (WrCommand) conn.CreateCommand())
						{
							cmd1.Transaction = txn;
							cmd1.CommandText = "delete from ScheduleVars where scheduleId = ?";
							cmd1.Set(0, id);
							cmd1.ExecuteNonQuery();
						}

						//delete Schedule item
						using (WrCommand cmd = (WrCommand) conn.CreateCommand())
						{
							cmd.Transaction = txn;
							cmd.CommandText = "delete from Schedule where scheduleId = ?";
							cmd.Set(0, id);
							// r counts only Schedule rows. An id that does not exist gives 0 and
							// still commits, with no exception.
							int r = cmd.ExecuteNonQuery();
							txn.Commit();
							if (log.IsDebugEnabled)
								log.Debug("Delete(" + id + ") = " + r);
							return r;
						}
					}
					catch (Exception e)
					{
						txn.Rollback();
						Auditor.LogWarn(EventWrapper.EVENT_SOURCE.AUTO_TAG_SERVER, Auditor.MODULE.EVENT,
							Auditor.OPERATION.DELETE, string.Format("Delete({0}) failed\nError: {1}", id, e.Message));
						log.Error(string.Format("Delete({0}) failed", id), e);
						throw;
					}
				}
			}
		}
	}
}
