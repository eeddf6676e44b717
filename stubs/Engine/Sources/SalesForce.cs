// Stand-in for the reporting engine's Salesforce driver and its sign-in service, as this library calls them.
using System;
using System.Collections.Generic;
using System.Web.Services.Protocols;

namespace ObterenReportsDrivers.SalesForce
{
    /// <summary>The session a sign-in opened.</summary>
    public partial class LoginResult
    {
        public string serverUrl;
        public string sessionId;
    }

    /// <summary>The header that carries the session to later calls.</summary>
    public partial class SessionHeader
    {
        public string sessionId;
    }

    /// <summary>
    /// The Salesforce sign-in service. No server is called: login accepts any user that gives a name
    /// and a password, and opens a new session at the service's own Url.
    /// </summary>
    public partial class SforceService
    {
        /// <summary>where the service is reached; a session moves it to its server.</summary>
        public string Url { get; set; } = "http://localhost/services/Soap/u";

        public SessionHeader SessionHeaderValue { get; set; }

        public LoginResult login(string username, string password)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                throw new SoapException("INVALID_LOGIN: Invalid username, password, security token; or user locked out.", SoapException.ClientFaultCode);
            return new LoginResult { serverUrl = Url, sessionId = Guid.NewGuid().ToString("N") };
        }
    }
}

namespace ObterenReportsAPI.net.obteren.api.csharp
{
    /// <summary>A Salesforce data source handed to the engine.</summary>
    public partial class SFDataSourceImpl : ObterenInterfaces.net.obteren.api.csharp.IReportDataSource, IDisposable
    {
        private readonly ObterenReportsDrivers.SalesForce.SforceService binding;
        private readonly SFDataSource provider = new SFDataSource();

        /// <summary>sign in with a name and password (no security token needed, as from a trusted network).</summary>
        public SFDataSourceImpl(ObterenReportsDrivers.SalesForce.SforceService binding, string username, string password, bool login)
            : this(binding, username, password, "", login)
        {
        }

        /// <summary>sign in with a name, password and security token; login false signs in on first use.</summary>
        public SFDataSourceImpl(ObterenReportsDrivers.SalesForce.SforceService binding, string username, string password, string securityToken, bool login)
        {
            this.binding = binding;
            provider.Username = username;
            provider.Password = (password ?? "") + (securityToken ?? "");
            if (login)
                provider.Login(binding);
        }

        public global::net.obteren.datasource.DataSourceProvider Datasource
        {
            get
            {
                if (provider.Session == null)
                    provider.Login(binding);
                return provider;
            }
        }

        public IDictionary<string, object> Map { get => provider.Map; set => provider.Map = value; }

        public void Close()
        {
            provider.Session = null;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>The engine's Salesforce data source: a signed-in session.</summary>
        public partial class SFDataSource : global::net.obteren.datasource.DataSourceProvider
        {
            public string Username { get; set; }
            public string Password { get; set; }
            public ObterenReportsDrivers.SalesForce.LoginResult Session { get; set; }

            public void Login(ObterenReportsDrivers.SalesForce.SforceService binding)
            {
                Session = binding.login(Username, Password);
                binding.Url = Session.serverUrl;
                binding.SessionHeaderValue = new ObterenReportsDrivers.SalesForce.SessionHeader { sessionId = Session.sessionId };
            }
        }
    }
}
