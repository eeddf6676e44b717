using System;
using System.Collections.Generic;
using System.IO;
using ElraNo.Resources;
using IReportDataSource = ObterenInterfaces.net.obteren.api.csharp.IReportDataSource;
using Report = net.obteren.api.csharp.Report;

namespace ElraNo.net.obteren.arrow.schedule
{
    /// <summary>
    /// A report that is run on a schedule: the template, the output format, when to run it and where the result goes.
    /// </summary>
    public class ScheduleItem
    {
        private readonly List<ScheduleVarItem> variables = new List<ScheduleVarItem>();

        public ScheduleItem(long id, string title, string description, string templateFileName, Report.REPORT_TYPE format,
            SchedulePeriod period, string saveFolder, int saveNum, string emailTo, long timestamp, DateTime runLast,
            string runResult, DateTime runNext)
        {
            Id = id;
            Title = title;
            Description = description;
            TemplateFileName = templateFileName;
            Format = format;
            Period = period;
            SaveFolder = saveFolder;
            SaveNum = saveNum;
            EmailTo = emailTo;
            Timestamp = timestamp;
            RunLast = runLast;
            RunResult = runResult;
            RunNext = runNext;
        }

        public long Id { get; private set; }

        /// <summary>set the id once the item is written to the database.</summary>
        public void setId(long id)
        {
            Id = id;
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public string TemplateFileName { get; set; }
        public Report.REPORT_TYPE Format { get; set; }
        public SchedulePeriod Period { get; set; }

        /// <summary>folder the report is saved to; null if it is not saved.</summary>
        public string SaveFolder { get; set; }

        /// <summary>how many reports to keep in the save folder; 0 for all.</summary>
        public int SaveNum { get; set; }

        /// <summary>semicolon separated list of the addresses the report is mailed to; null if none.</summary>
        public string EmailTo { get; set; }

        /// <summary>the revision stamp of the database row.</summary>
        public long Timestamp { get; private set; }

        public DateTime RunLast { get; set; }

        /// <summary>null if the last run succeeded, else the error.</summary>
        public string RunResult { get; set; }

        public DateTime RunNext { get; set; }

        public string SiteUrl { get; set; }
        public string System { get; set; }
        public string DataProfileGuid { get; set; }
        public bool IsRptAsm { get; set; }
        public string SaveSiteUrl { get; set; }

        public List<ScheduleVarItem> Variables
        {
            get { return variables; }
        }

        public bool IsSaveReport
        {
            get { return !string.IsNullOrEmpty(SaveFolder); }
        }

        public bool IsEmailTo
        {
            get { return !string.IsNullOrEmpty(EmailTo); }
        }

        public override string ToString()
        {
            return string.Format("{0}: {1} ({2}), {3}, next {4}, last {5}", Id, Title, TemplateFileName, Period, RunNext,
                RunLast == DateTime.MinValue ? GlobalStrings.ScheduleItem_schdItemNotRun : RunLast.ToString());
        }
    }

    /// <summary>
    /// A list of schedule items.
    /// </summary>
    public class ScheduleItemCollection : List<ScheduleItem>
    {
    }

    /// <summary>
    /// The value a schedule passes for one template variable.
    /// </summary>
    public class ScheduleVarItem
    {
        /// <summary>
        /// A fixed value or a date computed from the day the report runs.
        /// </summary>
        public enum CAL_OFFSET
        {
            FIXED,
            TODAY,
            START_OF_WEEK,
            START_OF_MONTH,
            START_OF_QUARTER,
            START_OF_YEAR
        }

        public ScheduleVarItem(long scheduleId, string name, object value, CAL_OFFSET calOffset)
        {
            ScheduleId = scheduleId;
            Name = name;
            Value = value;
            CalOffset = calOffset;
        }

        public long ScheduleId { get; set; }
        public string Name { get; set; }
        public object Value { get; set; }
        public CAL_OFFSET CalOffset { get; set; }
    }

    /// <summary>
    /// The result of running a schedule item.
    /// </summary>
    public class ScheduleRunItem
    {
        public ScheduleRunItem(ScheduleItem item, string savedFile, string sentTo)
        {
            Item = item;
            SavedFile = savedFile;
            SentTo = sentTo;
            RunResult = item.RunResult;
        }

        public ScheduleItem Item { get; private set; }

        /// <summary>the file the report was saved to; null if none.</summary>
        public string SavedFile { get; private set; }

        /// <summary>semicolon separated list of the addresses the report was mailed to; null if none.</summary>
        public string SentTo { get; private set; }

        /// <summary>null on success, else the error.</summary>
        public string RunResult { get; private set; }

        /// <summary>the generated report.</summary>
        public Stream ReportStream { get; set; }

        public override string ToString()
        {
            return RunResult ?? GlobalStrings.ScheduleRunItem_errorSuccess;
        }
    }

    /// <summary>
    /// The row to update was deleted by someone else.
    /// </summary>
    public class DeletedDataException : ApplicationException
    {
        public DeletedDataException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The row to update was changed by someone else after it was read.
    /// </summary>
    public class ExpiredDataException : ApplicationException
    {
        public ExpiredDataException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// An open engine data source and the name the template knows it by.
    /// </summary>
    public class DataSourceBinding
    {
        public DataSourceBinding(string name, IReportDataSource dataSource)
        {
            Name = name;
            DataSource = dataSource;
        }

        public string Name { get; private set; }
        public IReportDataSource DataSource { get; private set; }
    }

    /// <summary>
    /// The data sources a scheduled report runs against.
    /// </summary>
    public class DataSourceBindingCollection : List<DataSourceBinding>
    {
    }
}
