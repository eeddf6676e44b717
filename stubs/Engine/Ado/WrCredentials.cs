// Stand-in for the reporting engine's SQL layer, as this library calls it: the credentials used to connect.
namespace Kailua.net.obteren.utils
{
    /// <summary>How to sign in to a data source: the Windows identity, or a name and password (with an optional token).</summary>
    public partial class WrCredentials
    {
        public enum CREDENTIALS_MODE { NONE, ANONYMOUS, BASIC, NTLOGIN, WINDOWS_IDENTITY, PROMPT }

        public enum TOKEN_TYPE { NONE, EC2_TOKEN }

        /// <summary>Use the Windows identity of the user.</summary>
        public WrCredentials() : this(CREDENTIALS_MODE.WINDOWS_IDENTITY) { }

        public WrCredentials(CREDENTIALS_MODE mode)
        {
            Mode = mode;
        }

        public WrCredentials(string username, string password) : this(null, username, password) { }

        public WrCredentials(string domain, string username, string password)
        {
            Mode = CREDENTIALS_MODE.BASIC;
            Domain = domain;
            Username = username;
            Password = password;
        }

        public WrCredentials(string username, string password, string securityToken, TOKEN_TYPE tokenType) : this(null, username, password)
        {
            SecurityToken = securityToken;
            TokenType = tokenType;
        }

        public WrCredentials(WrCredentials src)
        {
            Mode = src.Mode;
            Domain = src.Domain;
            Username = src.Username;
            Password = src.Password;
            SecurityToken = src.SecurityToken;
            TokenType = src.TokenType;
        }

        public CREDENTIALS_MODE Mode { get; set; }

        public string Domain { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string SecurityToken { get; set; }

        public TOKEN_TYPE TokenType { get; set; }

        public bool HasSecurityToken => !string.IsNullOrEmpty(SecurityToken);

        public bool UseWindowsIdentity => Mode == CREDENTIALS_MODE.WINDOWS_IDENTITY || Mode == CREDENTIALS_MODE.NTLOGIN;

        /// <summary>True when the user must still be asked for the name or password.</summary>
        public bool IncompleteCredentials => Mode == CREDENTIALS_MODE.PROMPT || (Mode == CREDENTIALS_MODE.BASIC && string.IsNullOrEmpty(Username));

        /// <summary>domain\username, or the username alone.</summary>
        public string FullName => string.IsNullOrEmpty(Domain) ? Username : Domain + "\\" + Username;
    }
}
