/*
 * Supplies display metadata for an ADO vendor: its name, its category, a help link and a logo. The
 * constructor uses the vendor's name, or SQL_CATEGORY when the vendor is null, and always sets
 * Category to SQL_CATEGORY. Logo tests the vendor's runtime type against the vendor classes one at
 * a time in a fixed order and returns the bitmap for the first match. It falls back to a default
 * image when nothing matches.
 */
using System.Drawing;
using net.obteren.utils.ado;
using net.obteren.utils.ado.DB2;
using net.obteren.utils.ado.MySql;
using net.obteren.utils.ado.Oracle;
using net.obteren.utils.ado.PostgreSql;
using net.obteren.utils.ado.Access;
using net.obteren.utils.ado.Excel;
using net.obteren.utils.ado.Azure;
using net.obteren.utils.ado.SqlServer;
using net.obteren.utils.ado.Redshift;
using net.obteren.utils.ado.ODBC;
using net.obteren.utils.ado.OleDb;
using net.obteren.utils.ado.Unknown;

namespace ElraNo.net.obteren.arrow.datasource.ado
{
    class AdoVendorMetaData:VendorMetaData
    {
        /// <summary>
        /// May be null. Logo handles null through its final fallback, because an "is" test on null
        /// is always false.
        /// </summary>
        private readonly WrVendor vendor;

        public AdoVendorMetaData(WrVendor vendor)
        {
            this.vendor = vendor;
            Name = vendor == null ? SQL_CATEGORY : vendor.Name;
            Category = SQL_CATEGORY;
            HelpUrl = "http://docs.example/ATSQLConnect";
        }

        public System.Drawing.Bitmap Logo
        {
            get
            {
                // The "is" checks also match subclasses, so the order of the tests decides which
                // logo wins when one vendor class derives from another. ODBC and OLE DB vendors
                // share one image.
                if (vendor is WrDB2Vendor)
                    return global::ElraNo.Resources.DataSourceLogos.db2;
                if (vendor is WrMySqlVendor)
                    return global::ElraNo.Resources.DataSourceLogos.mysql;
                if (vendor is WrOracleVendor)
                    return global::ElraNo.Resources.DataSourceLogos.oracle;
                if (vendor is WrPostgreSqlVendor)
                    return global::ElraNo.Resources.DataSourceLogos.postgresql;
                if (vendor is WrAccessVendor)
                    return global::ElraNo.Resources.DataSourceLogos.access;
                if (vendor is WrExcelVendor)
                    return global::ElraNo.Resources.DataSourceLogos.excel;
                if (vendor is WrAzureVendor)
                    return global::ElraNo.Resources.DataSourceLogos.WindowsAzure_16xLG_Cyan;
                if (vendor is WrSqlServerVendor)
                    return global::ElraNo.Resources.DataSourceLogos.sql_server;
                if (vendor is WrRedshiftVendor)
                    return global::ElraNo.Resources.DataSourceLogos.aws_redshift;
                if (vendor is WrOdbcVendor)
                    return global::ElraNo.Resources.DataSourceLogos.ODBCAttribute;
                if (vendor is WrOleDbVendor)
                    return global::ElraNo.Resources.DataSourceLogos.ODBCAttribute;
                if (vendor is WrUnknownVendor)
                    return global::ElraNo.Resources.DataSourceLogos.Schema_16xLG;
                // Reached for a null vendor and for any vendor type not listed above.
                return global::ElraNo.Resources.DataSourceLogos.Reports_collapsed_12995;
            }
        }
    }
}
