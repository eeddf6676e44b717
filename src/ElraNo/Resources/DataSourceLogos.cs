/*
 * Serves the data source logos as bitmaps from the embedded resource set
 * ElraNo.Resources.DataSourceLogos in this assembly. Every logo property calls Get with its
 * resource name. Get asks the one shared ResourceManager for that object in the chosen Culture and
 * casts it to Bitmap.
 */
namespace ElraNo.Resources {
    /// <summary>
    ///   The logos of the data source types (strongly typed, over DataSourceLogos.resx).
    /// </summary>
    public static class DataSourceLogos {

        /// <summary>
        /// Created on the first read of ResourceManager and reused for every later lookup.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Only the first call builds the manager; after that the cached one is returned.
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("ElraNo.Resources.DataSourceLogos", typeof(DataSourceLogos).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// While this is null, GetObject falls back to the current UI culture; set it to look up
        /// logos for another culture.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        private static global::System.Drawing.Bitmap Get(string name) {
            // A name with no resource gives null, and a resource that is not a Bitmap makes the
            // cast throw InvalidCastException.
            return (global::System.Drawing.Bitmap)ResourceManager.GetObject(name, Culture);
        }

        public static global::System.Drawing.Bitmap ODBCAttribute => Get("ODBCAttribute");

        public static global::System.Drawing.Bitmap OData => Get("OData");

        public static global::System.Drawing.Bitmap Reports_collapsed_12995 => Get("Reports_collapsed_12995");

        public static global::System.Drawing.Bitmap SForce_logo => Get("SForce_logo");

        public static global::System.Drawing.Bitmap Schema_16xLG => Get("Schema_16xLG");

        public static global::System.Drawing.Bitmap WindowsAzure_16xLG_Cyan => Get("WindowsAzure_16xLG_Cyan");

        public static global::System.Drawing.Bitmap access => Get("access");

        public static global::System.Drawing.Bitmap aws_redshift => Get("aws_redshift");

        public static global::System.Drawing.Bitmap db2 => Get("db2");

        public static global::System.Drawing.Bitmap excel => Get("excel");

        public static global::System.Drawing.Bitmap json_logo => Get("json_logo");

        public static global::System.Drawing.Bitmap mongodb_logo => Get("mongodb_logo");

        public static global::System.Drawing.Bitmap mysql => Get("mysql");

        public static global::System.Drawing.Bitmap oracle => Get("oracle");

        public static global::System.Drawing.Bitmap postgresql => Get("postgresql");

        public static global::System.Drawing.Bitmap sql_server => Get("sql_server");

        public static global::System.Drawing.Bitmap xml => Get("xml");
    }
}
