using System;
using System.Collections.Generic;

namespace ElraNo.net.obteren.arrow.utils
{
	/// <summary>
	/// a class to store the mapping of a driver class to connection string, so we can get the appropriate driver and connection values
	/// </summary>
	class JdbcData
	{
		public static List<JdbcData> jdbcMap;
		static JdbcData()
		{
			jdbcMap = new List<JdbcData>();
			jdbcMap.Add(new JdbcData("System.Data.SqlClient", "com.microsoft.sqlserver.jdbc.SQLServerDriver", "jdbc:sqlserver://%SERVER%%SC%DatabaseName=%DATABASE%"));
			jdbcMap.Add(new JdbcData("IBM.Data.DB2", "COM.ibm.db2.jdbc.app.DB2Driver", "jdbc:db2://%SERVER%/%DATABASE%"));
			jdbcMap.Add(new JdbcData("Oracle.DataAccess.Client", "oracle.jdbc.driver.OracleDriver", "jdbc:oracle:thin:@//%SERVER%:1521/%DATABASE%"));
			jdbcMap.Add(new JdbcData("MySql.Data.MySqlClient", "com.mysql.jdbc.Driver", "jdbc:mysql://%SERVER%/%DATABASE%"));
            jdbcMap.Add(new JdbcData("Npgsql", "com.amazon.redshift.jdbc41.Driver", "jdbc:redshift://%SERVER%/%DATABASE%"));
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="netDriverName">the driverclass used for the ADO driver</param>
		/// <param name="jdbcDriverName">the jdbc java equivalent driver</param>
		/// <param name="jdbcUrl">url formatted for jdbc driver</param>
		public JdbcData(string netDriverName, string jdbcDriverName, string jdbcUrl)
		{
			this.netDriverName = netDriverName;
			this.jdbcDriverName = jdbcDriverName;
			this.jdbcUrl = jdbcUrl;
		}

		/// <summary>
		/// Get the driverName needed from the drivertype passed in and a set of credentials
		/// </summary>
		/// <param name="factoryClass">the driver class</param>
		/// <returns>appropriate driver name equiv</returns>
		public static JdbcData GetDriverName(string factoryClass)
		{
			foreach (JdbcData jdbcdata in jdbcMap)
			{
				if (jdbcdata.netDriverName.Substring(0, Math.Min(factoryClass.Length, jdbcdata.netDriverName.Length)).Contains(factoryClass.Substring(0, Math.Min(factoryClass.Length, jdbcdata.netDriverName.Length))))
				{
					return jdbcdata;
				}
			}
			throw new NotImplementedException("User is attempting to generate code on a template that is not a supported jdbc type, driver: " + factoryClass);
		}

		#region Operations
		//dot net driver class name
		internal string netDriverName;
		//jdbc driver name
		internal string jdbcDriverName;
		//url for generatecode, but with placeholders per database
		internal string jdbcUrl;
		#endregion
	}
}
