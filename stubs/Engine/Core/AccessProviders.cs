// Stand-in for the reporting engine's access providers (how a data source's file or url is read), as this library calls them.
namespace ObterenReportsDrivers.net.obteren.AccessProviders
{
    /// <summary>Reads a data source's file or url, with the connection properties it takes.</summary>
    public partial class BaseFullAccessProvider
    {
        /// <summary>One connection property: name, description, key, value, type.</summary>
        public partial class PropertyInfo
        {
        }
    }
}
