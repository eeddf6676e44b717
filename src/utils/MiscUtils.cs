using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Kailua.net.obteren.utils;

namespace ElraNo.net.obteren.arrow.utils
{
	/// <summary>
	/// Small helpers shared across the library: the report locale, the debug flag, the encryption of
	/// stored data source credentials and the prefix given to a namespace that has none.
	/// </summary>
	public static class MiscUtils
	{
		/// <summary>The prefix given to an XML namespace that has none ("NS", then "NS1", "NS2", ...).</summary>
		public const string DefaultNamespacePrefix = "NS";

		/// <summary>Extra entropy so that other programs of the user do not read the credentials as plain DPAPI data.</summary>
		private static readonly byte[] entropy = Encoding.UTF8.GetBytes("ElraNo.Credentials");

		/// <summary>The locale set in the options (such as "en-US"), or null when none is set.</summary>
		public static string LocaleAsString
		{
			get { return string.IsNullOrEmpty(OptionsServer.Language) ? null : OptionsServer.Language; }
		}

		/// <summary>The locale set in the options, else the one of the current culture.</summary>
		public static java.util.Locale LocaleAsLocale
		{
			get
			{
				string loc = LocaleAsString;
				if (loc == null)
					return java.util.Locale.getDefault();
				string[] parts = loc.Split('-', '_');
				return new java.util.Locale(parts[0], parts.Length > 1 ? parts[1] : "");
			}
		}

		/// <summary>True in a debug build.</summary>
		public static bool IsDebug()
		{
#if DEBUG
			return true;
#else
			return false;
#endif
		}

		public static string EncryptCredentials(WrCredentials credentials)
		{
			return Encrypt(credentials.Domain, credentials.Username, credentials.Password);
		}

		public static string EncryptCredentials(string username, string password)
		{
			return Encrypt(null, username, password);
		}

		/// <summary>The credentials that EncryptCredentials wrote for this user, or null if they cannot be read.</summary>
		public static WrCredentials DecryptCredentials(string encrypted)
		{
			try
			{
				byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(encrypted), entropy, DataProtectionScope.CurrentUser);
				string[] parts = Encoding.UTF8.GetString(plain).Split('\0');
				if (parts.Length != 3)
					return null;
				return new WrCredentials(parts[0].Length == 0 ? null : parts[0], parts[1].Length == 0 ? null : parts[1], parts[2]);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>Domain, name and password, protected for the current Windows user (DPAPI), as base64.</summary>
		private static string Encrypt(string domain, string username, string password)
		{
			string plain = (domain ?? "") + '\0' + (username ?? "") + '\0' + (password ?? "");
			byte[] cipher = ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), entropy, DataProtectionScope.CurrentUser);
			return Convert.ToBase64String(cipher);
		}
	}
}
