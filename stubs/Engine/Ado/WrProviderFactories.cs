// Stand-in for the reporting engine's SQL layer, as this library calls it: the registry of vendors.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using net.obteren.utils.ado.Access;
using net.obteren.utils.ado.Azure;
using net.obteren.utils.ado.DB2;
using net.obteren.utils.ado.Excel;
using net.obteren.utils.ado.MySql;
using net.obteren.utils.ado.ODBC;
using net.obteren.utils.ado.OleDb;
using net.obteren.utils.ado.Oracle;
using net.obteren.utils.ado.PostgreSql;
using net.obteren.utils.ado.Redshift;
using net.obteren.utils.ado.SqlServer;
using net.obteren.utils.ado.Unknown;

namespace net.obteren.utils.ado
{
    /// <summary>Finds the vendor for a provider class or vendor name.</summary>
    public static partial class WrProviderFactories
    {
        /// <summary>The known vendors.</summary>
        public partial class ProviderInfo
        {
            public ProviderInfo(WrVendor[] vendors)
            {
                Vendors = vendors;
            }

            public WrVendor[] Vendors { get; }
        }

        private static WrVendor[] Known() => new WrVendor[]
        {
            new WrSqlServerVendor(), new WrMySqlVendor(), new WrPostgreSqlVendor(), new WrOracleVendor(), new WrDB2Vendor(), new WrOdbcVendor(),
            new WrOleDbVendor(), new WrAccessVendor(), new WrExcelVendor(), new WrAzureVendor(), new WrRedshiftVendor()
        };

        /// <summary>The vendors whose provider is installed here.</summary>
        public static ProviderInfo GetAllProviders() => new ProviderInfo(Known().Where(v => v.IsInstalled).ToArray());

        private static WrVendor Find(string nameOrClass)
        {
            if (string.IsNullOrEmpty(nameOrClass))
                return null;
            WrVendor[] known = Known();
            return known.FirstOrDefault(v => string.Equals(v.Name, nameOrClass, StringComparison.OrdinalIgnoreCase))
                   ?? known.FirstOrDefault(v => string.Equals(v.ProviderClass, nameOrClass, StringComparison.OrdinalIgnoreCase))
                   ?? (nameOrClass.StartsWith("MySql", StringComparison.OrdinalIgnoreCase) ? new WrMySqlVendor() : null);
        }

        /// <summary>The vendor with this name or ADO.NET provider class.</summary>
        public static WrVendor CreateProvider(string nameOrClass)
        {
            return Find(nameOrClass) ?? new WrUnknownVendor(nameOrClass, "", nameOrClass);
        }

        /// <summary>The vendor with this name, else with this provider class, else a vendor over the provider class alone.</summary>
        public static WrVendor CreateProvider(string name, string description, string providerClass)
        {
            return Find(name) ?? Find(providerClass) ?? new WrUnknownVendor(name, description, providerClass);
        }

        /// <summary>Drop the framework notation (" (.NET 4.0)") that later versions added to provider names and classes.</summary>
        public static void AdjustProvider(ref string providerClass, ref string providerName)
        {
            const string notation = @"\s*\(?\.net\s*[0-9.]*\)?\s*$";
            providerClass = providerClass == null ? null : Regex.Replace(providerClass, notation, "", RegexOptions.IgnoreCase);
            providerName = providerName == null ? null : Regex.Replace(providerName, notation, "", RegexOptions.IgnoreCase);
        }
    }
}
