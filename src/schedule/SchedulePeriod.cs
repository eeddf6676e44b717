using System;
using System.Globalization;
using ElraNo.Resources;

namespace ElraNo.net.obteren.arrow.schedule
{
    /// <summary>
    /// When a schedule item runs: the time of day, the time zone and culture, and how it repeats.
    /// </summary>
    public abstract class SchedulePeriod
    {
        public enum REPEAT
        {
            DAILY,
            WEEKLY,
            MONTHLY,
            YEARLY
        }

        protected SchedulePeriod()
        {
            RunZone = TimeZoneInfo.Local;
            RunTime = DateTime.Now;
            Culture = CultureInfo.CurrentUICulture;
        }

        public abstract REPEAT RepeatType { get; }

        /// <summary>the time zone RunTime is in.</summary>
        public TimeZoneInfo RunZone { get; set; }

        /// <summary>the first run; its time of day is when each run starts.</summary>
        public DateTime RunTime { get; set; }

        /// <summary>the culture used for the dates computed for the variables.</summary>
        public CultureInfo Culture { get; set; }
    }

    /// <summary>
    /// Runs every N days or every weekday.
    /// </summary>
    public class ScheduleDaily : SchedulePeriod
    {
        public enum CYCLE
        {
            EVERY_N_DAYS,
            EVERY_WEEKDAY
        }

        public ScheduleDaily(CYCLE cycle, int period)
        {
            Cycle = cycle;
            Period = period;
        }

        public override REPEAT RepeatType
        {
            get { return REPEAT.DAILY; }
        }

        public CYCLE Cycle { get; set; }

        /// <summary>number of days between runs.</summary>
        public int Period { get; set; }

        public override string ToString()
        {
            return Cycle == CYCLE.EVERY_WEEKDAY
                ? string.Format(GlobalStrings.ScheduleDaily_schdDayWeekdays, RunTime)
                : string.Format(GlobalStrings.ScheduleDaily_schdDayNDays, Period, RunTime);
        }
    }

    /// <summary>
    /// Runs every N weeks on the given days.
    /// </summary>
    public class ScheduleWeekly : SchedulePeriod
    {
        [Flags]
        public enum DAYS
        {
            SUNDAY = 0x01,
            MONDAY = 0x02,
            TUESDAY = 0x04,
            WEDNESDAY = 0x08,
            THURSDAY = 0x10,
            FRIDAY = 0x20,
            SATURDAY = 0x40
        }

        public ScheduleWeekly(int period, DAYS days)
        {
            Period = period;
            Days = days;
        }

        public override REPEAT RepeatType
        {
            get { return REPEAT.WEEKLY; }
        }

        /// <summary>number of weeks between runs.</summary>
        public int Period { get; set; }

        public DAYS Days { get; set; }

        public override string ToString()
        {
            return string.Format(GlobalStrings.ScheduleWeekly_schdWeekly, Period) + " " + Days;
        }
    }

    /// <summary>
    /// The parts that the monthly and yearly schedules share: a day of the month or a weekday of a week of the month.
    /// </summary>
    public abstract class ScheduleMonth : SchedulePeriod
    {
        public enum CYCLE
        {
            DAY,
            WEEKDAY
        }

        public enum WEEK
        {
            FIRST,
            SECOND,
            THIRD,
            FOURTH,
            LAST
        }

        public enum WEEKDAY
        {
            SUNDAY,
            MONDAY,
            TUESDAY,
            WEDNESDAY,
            THURSDAY,
            FRIDAY,
            SATURDAY,
            DAY,
            WEEKDAY,
            WEEKEND_DAY
        }

        protected ScheduleMonth(CYCLE cycle, int day, WEEK week, WEEKDAY weekday)
        {
            Cycle = cycle;
            Day = day;
            Week = week;
            Weekday = weekday;
        }

        public CYCLE Cycle { get; set; }

        /// <summary>day of the month (CYCLE.DAY).</summary>
        public int Day { get; set; }

        /// <summary>week of the month (CYCLE.WEEKDAY).</summary>
        public WEEK Week { get; set; }

        /// <summary>day of that week (CYCLE.WEEKDAY).</summary>
        public WEEKDAY Weekday { get; set; }

        protected static string WeekText(WEEK week)
        {
            switch (week)
            {
                case WEEK.FIRST:
                    return GlobalStrings.ScheduleMonthly_calWeekFirst;
                case WEEK.SECOND:
                    return GlobalStrings.ScheduleMonthly_calWeekSecond;
                case WEEK.THIRD:
                    return GlobalStrings.ScheduleMonthly_calWeekThird;
                case WEEK.FOURTH:
                    return GlobalStrings.ScheduleMonthly_calWeekFourth;
                default:
                    return GlobalStrings.ScheduleMonthly_calWeekLast;
            }
        }

        protected static string WeekdayText(WEEKDAY weekday)
        {
            switch (weekday)
            {
                case WEEKDAY.DAY:
                    return GlobalStrings.ScheduleMonthly_calWeekFirstDay;
                case WEEKDAY.WEEKDAY:
                    return GlobalStrings.ScheduleMonthly_calWeekFirstWeekday;
                case WEEKDAY.WEEKEND_DAY:
                    return GlobalStrings.ScheduleMonthly_calWeekFirstWeekend;
                default:
                    return CultureInfo.CurrentUICulture.DateTimeFormat.GetDayName((DayOfWeek)weekday);
            }
        }
    }

    /// <summary>
    /// Runs every N months.
    /// </summary>
    public class ScheduleMonthly : ScheduleMonth
    {
        public ScheduleMonthly(CYCLE cycle, int day, WEEK week, WEEKDAY weekday, int period)
            : base(cycle, day, week, weekday)
        {
            Period = period;
        }

        public override REPEAT RepeatType
        {
            get { return REPEAT.MONTHLY; }
        }

        /// <summary>number of months between runs.</summary>
        public int Period { get; set; }

        public override string ToString()
        {
            return Cycle == CYCLE.DAY
                ? string.Format(GlobalStrings.ScheduleMonthly_schdMonDay, Period, Day)
                : string.Format(GlobalStrings.ScheduleMonthly_schdMonWeekDay, Period, WeekText(Week), Period, WeekdayText(Weekday));
        }
    }

    /// <summary>
    /// Runs every year in the given month.
    /// </summary>
    public class ScheduleYearly : ScheduleMonth
    {
        public enum MONTH
        {
            JANUARY = 1,
            FEBRUARY,
            MARCH,
            APRIL,
            MAY,
            JUNE,
            JULY,
            AUGUST,
            SEPTEMBER,
            OCTOBER,
            NOVEMBER,
            DECEMBER
        }

        public ScheduleYearly(CYCLE cycle, int day, MONTH month, WEEK week, WEEKDAY weekday)
            : base(cycle, day, week, weekday)
        {
            Month = month;
        }

        public override REPEAT RepeatType
        {
            get { return REPEAT.YEARLY; }
        }

        public MONTH Month { get; set; }

        public override string ToString()
        {
            string month = CultureInfo.CurrentUICulture.DateTimeFormat.GetMonthName((int)Month);
            return Cycle == CYCLE.DAY
                ? string.Format(GlobalStrings.ScheduleYearly_schdYearDay, 1, month, Day)
                : string.Format(GlobalStrings.ScheduleYearly_schdYearWeekDay, 1, WeekText(Week), WeekdayText(Weekday), "", month);
        }
    }
}
