using System;
using System.Collections.Generic;
using ObterenReportsDrivers.net.obteren.AccessProviders;
using ElraNo.net.obteren.arrow.datasource;

namespace ElraNo.net.obteren.arrow.@internal
{
	/// <summary>
	/// Mode for application: basic, pod, jax, max, design, query.
	/// </summary>
	[Flags]
	public enum MODE
	{
		BASIC   = 0x0001,
		POD_ONLY= 0x0002,
		MAX     = 0x0004,
		JAX     = 0x0008,
		BI_DESIGN= 0x0010,
		BI_QUERY = 0x0020,
		ALL     = BASIC | POD_ONLY | MAX | JAX | BI_DESIGN | BI_QUERY,
		DEFAULT = BASIC
	}

	/// <summary>
	///     Status of the application.<br />
	/// </summary>
	public enum APP_STATUS
	{
		/// <summary>
		///     Everything is okay - use the app.
		/// </summary>
		GOOD,

		/// <summary>
		///     Can't make out if the registry key was okay. rerun setup.
		/// </summary>
		UNKNOWN,

		/// <summary>
		///     No key found at all - can't do anything - show demo dialog.
		/// </summary>
		NO_LICENSE_KEY,

		/// <summary>
		///     Can't read the key - can't do anything - show demo dialog.
		/// </summary>
		BAD_UUENCODE,

		/// <summary>
		///     Can't decrypt the key - can't do anything - show demo dialog.
		/// </summary>
		BAD_ENCRYPTION,

		/// <summary>
		///     Can't parse the XML in the key - can't do anything - show demo dialog.
		/// </summary>
		BAD_XML,

		/// <summary>
		///     XML is okay but we are missing some info - show demod dialog.
		/// </summary>
		MISSING_NODE,

		/// <summary>
		///     Error parsing the ini XML - show demo dialog.
		/// </summary>
		PARSE_ERROR1,

		/// <summary>
		///     Error parsing the license XML - show demo dialog.
		/// </summary>
		PARSE_ERROR2,

		/// <summary>
		///     This copy of the app is too old for the current license
		/// </summary>
		VERSION,

		/// <summary>
		///     This license is too old for the current app
		/// </summary>
		MIN_VERSION,

		/// <summary>
		///     Wrong app for the license
		/// </summary>
		WRONG_PRODUCT,

		/// <summary>
		///     The license has expired
		/// </summary>
		EXPIRED,

		/// <summary>
		///     The license has expired
		/// </summary>
		PREV_EXPIRED,

		/// <summary>
		///     The license is valid but the template is not (available for use only for pod license)
		/// </summary>
		WRONG_TEMPLATE,
        
        /// <summary>
		///  The license has been revoked
		/// </summary>
		REVOKED,

        /// <summary>
        /// Attempt to connect to the license server failed
        /// </summary>
		LICENSE_SERVER_ERROR,

        /// <summary>
        /// More autotags than our server will allow us to have without upgrading our license.
        /// </summary>
        OVER_ALLOWED_NUMBER_OF_AUTOTAGS
    }

	/// <summary>
	///Which product is running
	/// </summary>
	public enum APP_PRODUCT
	{
		UNKNOWN,
		ENGINE,
		AUTOTAG,
		ARROW,
		JAVELIN,
		SORCERER
	}

	/// <summary>
	/// Template type (what extension the template would have).
	/// </summary>
	[Flags]
	public enum APP_TEMPLATE
	{
		WORD = 0x0001,
		EXCEL = 0x0002,
		POWERPOINT = 0x0004,
		ALL = WORD | EXCEL | POWERPOINT
	}

	///<summary>Enum for the several output formats</summary>
	[Flags]
	public enum APP_OUTPUT_FORMAT
	{
		CSV = 0x0001,
		DOCX = 0x0002,
		SPREADML = 0x0004,
		HTML = 0x0008,
		PDF = 0x0010,
		PPTX = 0x0020,
		PRINTER = 0x0040,
		RTF = 0x0080,
		TXT = 0x0100,
		WORDML = 0x0200,
		XLS = 0x0400,
		XLSX = 0x0800,
		ALL = 0x0FFF,
	}

	/// <summary>
	///Enum or the given arrow version and the platform.
	/// </summary>
	public enum PLATFORM
	{
		UNKNOWN,
		JAVA,
		DOTNET,
		NATIVE
	}

	/// <summary>
	/// Common interface for both Javelin and Arrow's app info.
	/// </summary>
	public interface IProductInfo
	{
		int Id { get; }

		/// <summary>
		///     The prouct (OBTEREN, AUTOTAG, ...) used to create the license.
		/// </summary>
		APP_PRODUCT Product { get; }
		/// <summary>
		///     Which platform this arrow is for (PLATFORM_STANDARD or PLATFORM_MAC).
		/// </summary>
		PLATFORM Platform { get; }
		/// <summary>
		///     Vendor this license was provided to.
		/// </summary>
		string Company { get; }
		/// <summary>
		///     Name of Contact at vendor this license was provided to.
		/// </summary>
		string Contact { get; }
		/// <summary>
		///     Version this license will allow for running.
		/// </summary>
		int Version { get; }

		/// <summary>
		///     String representation of Arrow's version.
		/// </summary>
		/// <returns>String representation of the Arrow version.</returns>
		string VersionStr { get; }

		/// <summary>
		///     Number of machines this is licensed for (0=unlimited).
		/// </summary>
		int NumMachines { get; }
		/// <summary>
		/// True if the license has been revoked.
		/// </summary>
		bool IsRevoked { get; }

		/// <summary>
		///     True if this is a demo.
		/// </summary>
		bool IsDemo { get; }
		/// <summary>
		///     True if this is express.
		/// </summary>
		bool IsExpress { get; }
		/// <summary>
		///     True if this is enterprise.
		/// </summary>
		bool IsEnterprise { get; }
		/// <summary>
		///     True if this is a beta copy (only needed for alpha/beta copies).
		/// </summary>
		bool IsTest { get; }
		/// <summary>
		///     True if we are an OEM.
		/// </summary>
		bool IsOem { get; }
		/// <summary>
		///     True if ASP (server-side).
		/// </summary>
		bool IsAsp { get; }
		/// <summary>
		/// True if they went over their licensed number of autotags - still can open documents, but not generate any new ones.
		/// </summary>
		bool IsExcessLicenses { get; }
		/// <summary>
		///     True if this is a student version (free).
		/// </summary>
		bool IsStudent { get; }
		/// <summary>
		///     Doesn't matter in license checking, but used for SmallWed/Eval so we know to send them to the website.
		/// </summary>
		bool IsWedOff { get; }
		/// <summary>
		/// Versions of software prior to this do not run this license.
		/// </summary>
		int MinVersion { get; }

		/// <summary>
		///     String representation of minimum version of Arrow this license will work with.
		/// </summary>
		/// <returns>String representation of minimum version of Arrow this license will work with.</returns>
		string MinVersionStr { get; }

		/// <summary>
		///     String to display at the bottom of the output.
		/// </summary>
		string Footer { get; }
		/// <summary>
		///     Max number of pages a report generated from this license can have.
		/// </summary>
		int MaxPages { get; }
		/// <summary>
		///     Template type (what extension the template will have).
		/// </summary>
		APP_TEMPLATE Template { get; }

		/// <summary>
		///     Template type (what extension the template will have).
		/// </summary>
		APP_OUTPUT_FORMAT OutputFormat { get; }

		/// <summary>
		/// The modes that are allowed (basic, pod, jax, max, etc.).
		/// </summary>
		MODE Modes { get; }
		/// <summary>
		/// The default mode.
		/// </summary>
		MODE DefaultMode { get; }

		/// <summary>
		/// always false - even scout click-throughs are not exposed with api.
		/// </summary>
		bool IsScoutLicense { get; }

		/// <summary>
		/// Return null if this is a valid scout license (or not a scout license at all).
		/// Otherwise return a message why not.
		/// </summary>
		string ScoutError { get; }

		/// <summary>
		///     When the copy will expire.
		/// </summary>
		DateTime Expires { get; }

		/// <summary>Potential licensee</summary>
		List<string> Addresses { get; }

		/// <summary>
		///     Menu 1 string that will appear on the plug-in menu. Returns null if the value is SC_NULL_STRING.
		/// </summary>
		/// <returns></returns>
		string CompanyMenu1 { get; }
		/// <summary>
		///     Menu 2 string that will appear on the plug-in menu. Returns null if the value is SC_NULL_STRING.
		/// </summary>
		/// <returns></returns>
		string CompanyMenu2 { get; }
		/// <summary>
		///     Website to launch for the plug-in.
		/// </summary>
		string CompanyWebsite { get; }
		/// <summary>
		///     Wikipedia page to launch for the plug-in.
		/// </summary>
		string CompanyWiki { get; }
		/// <summary>
		///     To put in the logo part of the Excel plug-in.
		/// </summary>
		string CompanyName { get; }

		/// <summary>
		///     True if the data probe should always be on (Arrow only).
		/// </summary>
		bool IsForceLurkerOn { get; }

		bool IsValid( APP_PRODUCT prod );

		APP_STATUS GetStatus( APP_PRODUCT prod );

		void Dispose();

		/// <summary>Starts license check thread</summary>
		void StartLicenseThread();
		/// <summary>Stops license check thread and waits for it to exit</summary>
		void StopLicenseThread();
		/// <summary>signal the license thread that we need to refresh our status now.</summary>
		void RequestLicenseCheck( bool forceCheck );

		void ReadRegistry( APP_PRODUCT requestedProduct );
	}
}
