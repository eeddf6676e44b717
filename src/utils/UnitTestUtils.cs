using System.Collections.Concurrent;
using System.Data.Common;
using System.IO;
using System;
using System.Xml.Serialization;
using log4net;
using System.Web.Configuration;

namespace ElraNo.net.obteren.arrow.utils
{
	/// <summary>
	/// Unit Test framework utils. Tools that all Arrow unit test should/could use.
	/// </summary>
	public class UnitTestUtils
	{
		/// <summary>
		/// Sql Server 2008 R2 Express parameters
		/// </summary>
		public static string TEST_SQLSERVER_SERVER = @"sqlhost.example\SQL2008";
		public static string TEST_SQLSERVER_USER = "test";
		public static string TEST_SQLSERVER_PASSWORD = "<password>";
		public static string TEST_SQLSERVER_DATABASE = "Northwind";
		public static string TEST_SQLSERVER_AW_DATABASE = "AdventureWorks";

		public static string TEST_MYSQL_SERVER = "mysqlhost.example";

		public static string makeArrowTestPath(string path)
		{
			string currentpath = System.Environment.CurrentDirectory;
			Console.WriteLine(currentpath);
			if (!currentpath.Contains("Debug") && !currentpath.Contains("Release")) // used when not in GUI runner, but in NUNIT 
			{
				path = @"..//" + path;
				currentpath = Path.GetFullPath(path);
			}
			return Path.GetFullPath(path);
			}
	}
}
