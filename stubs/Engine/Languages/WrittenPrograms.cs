// Stand-in for the reporting engine's types as the programs this library writes call them.
namespace ObterenReportsAPI.net.obteren.api.csharp
{
    public partial class SFDataSourceImpl
    {
        /// <summary>sign in to the Salesforce service at its default address with a name, password and security token.</summary>
        public SFDataSourceImpl(string username, string password, string securityToken, bool login)
            : this(new ObterenReportsDrivers.SalesForce.SforceService(), username, password, securityToken, login)
        {
        }
    }
}
