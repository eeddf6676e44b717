/*
 * Describes one data selection for a chart: a select string, the kind of data it holds and, for
 * dates, the time unit to group by. DataToString and DateBinToString map the DATA and DATE_BIN
 * enums to lowercase names. Those names label the shared wrapper objects built in the static
 * fields, and DataWrapper.Factory and DateBinWrapper.Factory return these objects instead of
 * making new ones. ParseData and ParseDateBin turn text back into enum values and fall back to a
 * default on failure.
 */
using System;

namespace ElraNo.net.obteren.arrow.charts
{
	public class ChartSelect
	{
		private readonly String select;
		/// <summary>
		/// Values are single bits so they can be combined, but DataToString and DataWrapper.Factory
		/// accept only single values; CATEGORY | NUMBER (5) makes both throw.
		/// </summary>
		[Flags]
		public enum DATA
		{
			CATEGORY = 0x1,
			DATE = 0x2,
			NUMBER = 0x4,
			SELECT = 0x8
		}

		;

		public enum DATE_BIN
		{
			MILLISECOND,
			SECOND,
			MINUTE,
			HOUR,
			DAY,
			WEEK,
			MONTH,
			QUARTER,
			YEAR
		}

		;

		public static String DataToString(DATA data)
		{
			switch (data)
			{
				case DATA.CATEGORY:
					return "category";
				case DATA.DATE:
					return "date";
				case DATA.NUMBER:
					return "number";
				case DATA.SELECT:
					return "select";
				default:
					throw new ApplicationException("Unknown DATA enum: " + data);
			}
		}

		public static String DateBinToString(DATE_BIN bin)
		{
			switch (bin)
			{
				case DATE_BIN.MILLISECOND:
					return "millisecond";
				case DATE_BIN.SECOND:
					return "second";
				case DATE_BIN.MINUTE:
					return "minute";
				case DATE_BIN.HOUR:
					return "hour";
				case DATE_BIN.DAY:
					return "day";
				case DATE_BIN.WEEK:
					return "week";
				case DATE_BIN.MONTH:
					return "month";
				case DATE_BIN.QUARTER:
					return "quarter";
				case DATE_BIN.YEAR:
					return "year";
				default:
					throw new ApplicationException("Unknow DATE_BIN enum: " + bin);
			}
		}

		/// <summary>
		/// The two-argument constructor leaves dateBin at its default, MILLISECOND (value 0), so
		/// DateBin only carries a chosen unit when the three-argument constructor was used.
		/// </summary>
		private readonly DATA dataType;
		private readonly DATE_BIN dateBin;

		public ChartSelect(String select, DATA dataType)

		{
			this.select = select;
			this.dataType = dataType;
		}

		public ChartSelect(String select, DATA dataType, DATE_BIN dateBin)

		{
			this.select = select;
			this.dataType = dataType;
			this.dateBin = dateBin;
		}

		public ChartSelect(ChartSelect src)
		{
			select = src.select;
			dataType = src.dataType;
			dateBin = src.dateBin;
		}

		public String Select { get { return select; } }
		public DATA DataType { get { return dataType; } }
		public DATE_BIN DateBin { get { return dateBin; } }

		public class DataWrapper
		{
			private readonly String name;
			private readonly DATA data;

			internal DataWrapper(String name, DATA data)
			{
				this.name = name;
				this.data = data;
			}

			public DATA Data { get { return data; } }

			public override string ToString()
			{
				return name;
			}

			/// <summary>
			/// Returns the shared category, number or date instance; SELECT and any combined value
			/// throw, because no wrapper is built for them.
			/// </summary>
			public static DataWrapper Factory(DATA data)
			{
				switch (data)
				{
					case DATA.CATEGORY:
						return ChartSelect.category;
					case DATA.NUMBER:
						return ChartSelect.number;
					case DATA.DATE:
						return ChartSelect.date;
					default:
						throw new ApplicationException("unknown data type " + data);
				}
			}
		}

		public class DateBinWrapper
		{
			private readonly String name;
			private readonly DATE_BIN dateBin;

			internal DateBinWrapper(String name, DATE_BIN dateBin)

			{
				this.name = name;
				this.dateBin = dateBin;
			}

			public DATE_BIN DateBin { get { return dateBin; } }

			public override string ToString()
			{
				return name;
			}

			/// <summary>
			/// Linear search of dateBinColl for the shared wrapper whose DateBin matches; every
			/// named DATE_BIN has one entry, so only values outside the enum, such as (DATE_BIN)42,
			/// throw.
			/// </summary>
			public static DateBinWrapper Factory(DATE_BIN bin)
			{
				foreach (var wrapper in dateBinColl)
					if (wrapper.DateBin == bin)
						return wrapper;
				throw new ApplicationException("unknown date_bin type " + bin);
			}
		}

		/// <summary>
		/// Static fields are initialized in the order written, before any static member of
		/// ChartSelect is first used, so the Factory methods find these already built.
		/// </summary>
		public static DataWrapper category = new DataWrapper(DataToString(DATA.CATEGORY), DATA.CATEGORY);
		public static DataWrapper number = new DataWrapper(DataToString(DATA.NUMBER), DATA.NUMBER);
		public static DataWrapper date = new DataWrapper(DataToString(DATA.DATE), DATA.DATE);

		public static DateBinWrapper[] dateBinColl =
		{
			new DateBinWrapper(DateBinToString(DATE_BIN.MILLISECOND), DATE_BIN.MILLISECOND),
			new DateBinWrapper(DateBinToString(DATE_BIN.SECOND), DATE_BIN.SECOND),
			new DateBinWrapper(DateBinToString(DATE_BIN.MINUTE), DATE_BIN.MINUTE),
			new DateBinWrapper(DateBinToString(DATE_BIN.HOUR), DATE_BIN.HOUR),
			new DateBinWrapper(DateBinToString(DATE_BIN.DAY), DATE_BIN.DAY),
			new DateBinWrapper(DateBinToString(DATE_BIN.WEEK), DATE_BIN.WEEK),
			new DateBinWrapper(DateBinToString(DATE_BIN.MONTH), DATE_BIN.MONTH),
			new DateBinWrapper(DateBinToString(DATE_BIN.QUARTER), DATE_BIN.QUARTER),
			new DateBinWrapper(DateBinToString(DATE_BIN.YEAR), DATE_BIN.YEAR)
		};

		/// <summary>
		/// The parse ignores case, so "Date" gives DATE. Enum.Parse also accepts comma-separated
		/// names, so "category,date" gives 3. Null, empty or unknown text falls back to CATEGORY.
		/// </summary>
		public static DATA ParseData(String str)
		{
			try
			{
				return (DATA)Enum.Parse(typeof(DATA), str, true);
			}
			catch (Exception)
			{
				return DATA.CATEGORY;
			}
		}

		/// <summary>
		/// Uses the same case-insensitive parse for date bins, with DAY as the fallback for text
		/// that does not parse.
		/// </summary>
		public static DATE_BIN ParseDateBin(String str)
		{
			try
			{
				return (DATE_BIN)Enum.Parse(typeof(DATE_BIN), str, true);
			}
			catch (Exception)
			{
				return DATE_BIN.DAY;
			}
		}
	}
}
