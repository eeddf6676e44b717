using System.Drawing;

namespace ElraNo.net.obteren.arrow.datasource
{
    /// <summary>
    /// What a data source tells about its vendor: name, category, logo and help page.
    /// </summary>
    public class VendorMetaData
    {
        public const string SQL_CATEGORY = "SQL";

        public string Name { get; set; }

        public string Category { get; set; }

        public Bitmap Logo { get; set; }

        public string HelpUrl { get; set; }
    }
}
