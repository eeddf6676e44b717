/*
 * Parses or builds MongoDB connection strings and keeps them in several forms. The dangerous form
 * carries the escaped real credentials and is used to connect. The starred form shows the user
 * name and one asterisk per password character for display. FullForSerializing replaces
 * "user:password" with the HAS_CREDS placeholder, which the XML readers later swap back for the
 * stored credentials. Three constructors take either separate parts, a string plus separate
 * credentials, or a string with credentials embedded. Host, port and database name are found by
 * index searches for "@", ",", "/" and "?".
 */
using System;
using Kailua.net.obteren.utils;
using MongoDB.Driver.Builders;

namespace ElraNo.net.obteren.arrow.datasource.mongodb.utils
{
    public class ConnectionStringHelper
    {
        /// <summary>
        /// Written in place of "user:password" in saved strings; MongoDBSourceInfo.FromXml and
        /// MongoDBConnectionNode.FromXml search for it and substitute the escaped stored
        /// credentials.
        /// </summary>
        public static readonly string HAS_CREDS = "***CREDENTIALS***";

        /// <summary>
        /// One asterisk per password character, so the display length matches the real one.
        /// </summary>
        private string starredPW;
        private string host;
        private string port;
        private string database;
        private string fullDangerous;
        private string fullStarred;

        /// <summary>
        /// MongoDB does not store auth in its connection string, so we need to parse that out before constructing the mongo connection string.
        /// </summary>
        public WrCredentials Credentials;

        #region init

        public ConnectionStringHelper(String host, String db, String username, String pw, String port)
        {
            // An empty host or database returns early and leaves every field, Credentials
            // included, at null.
            if (String.IsNullOrEmpty(host) || String.IsNullOrEmpty(db))
                return;

            /*
             * The mongo uses three types
             * ==========================
             * * Dangerous : Current connection string with credentials stored in memory.
             * * Safe : The connection string without credentials is stored in xml. Connection retrieves from credential store. Contains *.
             * * Starred : The connection string to be presented to the users. Contains *.
             */
            fullDangerous = "mongodb://";
            fullStarred = "mongodb://";

            // Credentials are stored even when they are empty, but they go into the strings only
            // when both user name and password are non-empty.
            Credentials = new WrCredentials(username, pw);
            starredPW = "";
            int pwsize = 0;
            if (pw != null) pwsize = pw.Length;
            for (int ii = 0; ii < pwsize; ii++)
                starredPW += "*";

            if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(pw))
            {
                fullStarred += username + ":" + starredPW + "@";
                fullDangerous += Uri.EscapeDataString(username) + ":" + Uri.EscapeDataString(pw) + "@";
            }

            fullDangerous += host;
            fullStarred += host;
            if (!String.IsNullOrEmpty(host))
            {
                // An empty port falls back to 27017, the standard MongoDB port.
                fullStarred += String.IsNullOrEmpty(port) ? ":27017" : ":" + port;
                fullDangerous += String.IsNullOrEmpty(port) ? ":27017" : ":" + port;
            }

            if (!String.IsNullOrEmpty(db))
            {
                fullStarred += "/" + db;
                fullDangerous += "/" + db;
            }

            this.host = host;
            this.database = db;
            this.port = port;
        }

        /// <summary>
        /// Expects connStr without embedded credentials; the separate user name and password are
        /// inserted right after the scheme.
        /// </summary>
        public ConnectionStringHelper(String connStr, String username, String pw)
        {
            if (!connStr.StartsWith("mongodb://"))
                connStr = "mongodb://" + connStr;

            int portIndex = connStr.IndexOf(':', "mongodb://".Length);
            int credIndex = connStr.IndexOf('@'); // Yes there can be more than one but we only support one cred

            if (!connStr.StartsWith("mongodb://"))
                connStr = "mongodb://" + connStr;

            // With either credential missing, the given string serves as both forms and
            // Credentials is empty.
            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(pw))
            {
                fullDangerous = connStr;
                fullStarred = connStr;
                Credentials = new WrCredentials();
                host = pullOutHost(connStr);
                port = pullOutPort(connStr);
                database = pullOutDBName(connStr);
                starredPW = "";
            }
            else
            {

                Credentials = new WrCredentials(username, pw);
                host = pullOutHost(connStr);
                port = pullOutPort(connStr);
                database = pullOutDBName(connStr);
                starredPW = "";
                if (Credentials.Password != null)
                {
                    for (int i = 0; i < Credentials.Password.Length; i++)
                        starredPW += "*";
                }
                fullStarred = "mongodb://" + Credentials.FullName + ":" + starredPW + "@" +
                              connStr.Substring("mongodb://".Length);
                // The user part comes from Credentials.FullName and is escaped only in the
                // dangerous form.
                fullDangerous = "mongodb://" + Uri.EscapeDataString(Credentials.FullName) + ":" + Uri.EscapeDataString(Credentials.Password) + "@" +
                                connStr.Substring("mongodb://".Length);
            }
        }

        public ConnectionStringHelper(String connStr)
        {
            if (!connStr.StartsWith("mongodb://"))
                connStr = "mongodb://" + connStr;
            // Stored before pullOutCreds strips the credentials, so the dangerous form keeps them
            // as written; host, port and database are parsed from the stripped string.
            fullDangerous = connStr;
            //now we need to pull the credentials out
            pullOutCreds(ref connStr);
            host = pullOutHost(connStr);
            port = pullOutPort(connStr);
            database = pullOutDBName(connStr);
            starredPW = "";
            if (Credentials.Password != null)
            {
                for (int i = 0; i < Credentials.Password.Length; i++)
                    starredPW += "*";
            }
            // Without a user name, the starred form is the stripped string itself.
            fullStarred = String.IsNullOrEmpty(Credentials.Username) ? connStr : "mongodb://" + Credentials.FullName + ":" + starredPW + "@" + connStr.Substring("mongodb://".Length);
        }

        private void pullOutCreds(ref string cs)
        {
            if (cs.Length < 10)
            {
                Credentials = new WrCredentials();
                return;
            }
            int portIndex = cs.IndexOf(':', "mongodb://".Length);
            int credIndex = cs.IndexOf('@'); // Yes there can be more than one but we only support one cred
            if (portIndex != -1 && credIndex > portIndex)
            {
                string name = Uri.UnescapeDataString(cs.Substring("mongodb://".Length, portIndex - "mongodb://".Length));
                string pw = Uri.UnescapeDataString(cs.Substring(portIndex + 1, credIndex - (portIndex + 1)));
                Credentials = new WrCredentials(name, pw);
                cs = "mongodb://" + cs.Substring(credIndex + 1);
            }
            else
            {
                Credentials = new WrCredentials();
            }
        }

        private string pullOutHost(string cs)
        {
            if (string.IsNullOrEmpty(cs) || cs == "mongodb://")
                return "";
            // The host window starts at '@' if one remains (dropped again below), otherwise just
            // after the scheme.
            int hostPortStart = cs.IndexOf("@");
            if (hostPortStart == -1)
                hostPortStart = "mongodb://".Length;

            int hostPortEnd = cs.IndexOf(","); // For replication sets
            if (hostPortEnd == -1)
                hostPortEnd = cs.IndexOf("/", "mongodb://".Length); // For server and database

            if (hostPortEnd == -1)
                hostPortEnd = cs.Length;

            string hostPort = cs.Substring(hostPortStart, hostPortEnd - hostPortStart);
            // Everything before the first ':' in the window is the host.
            int portBegin = hostPort.IndexOf(":");
            if (portBegin == -1)
            {
                return hostPort.StartsWith("@") ? hostPort.Substring(1) : hostPort;
            }
            else
            {
                hostPort = hostPort.Substring(0, portBegin);
                if (hostPort.StartsWith("@"))
                    return hostPort.Substring(1);
                else
                    return hostPort;
            }
        }

        private string pullOutPort(string cs)
        {
            if (string.IsNullOrEmpty(cs) || cs == "mongodb://")
                return "";
            int hostPortStart = cs.IndexOf("@");
            if (hostPortStart == -1)
                hostPortStart = "mongodb://".Length;

            int hostPortEnd = cs.IndexOf(","); // For replication sets
            if (hostPortEnd == -1)
                hostPortEnd = cs.IndexOf("/", "mongodb://".Length); // For server and database

            if (hostPortEnd == -1)
                hostPortEnd = cs.Length;

            string hostPort = cs.Substring(hostPortStart, hostPortEnd - hostPortStart);
            int portBegin = hostPort.IndexOf(":");
            if (portBegin == -1)
            {
                return "";
            }
            else
            {
                return hostPort.Substring(portBegin + 1);
            }
        }

        private string pullOutDBName(string cs)
        {
            if (string.IsNullOrEmpty(cs) || cs == "mongodb://")
                return "";

            int dbNameStart = cs.LastIndexOf("/");
            if (dbNameStart < "mongodb://".Length)
                return "";
            int dbNameEnd = cs.LastIndexOf("?");
            string dbName;
            if (dbNameEnd > dbNameStart)
            {
                dbName = cs.Substring(dbNameStart + 1, dbNameEnd - (dbNameStart + 1));
            }
            else
            {
                dbName = cs.Substring(dbNameStart + 1);
            }
            return dbName;
        }
        #endregion init

        #region properties

        public string Host
        {
            get
            {
                return host;
            }
        }

        public string Port
        {
            get
            {
                return port;
            }
        }

        public string Database
        {
            get
            {
                return database;
            }
        }

        public string UserName
        {
            get
            {
                return Credentials.Username;
            }
        }

        public string StarredPW
        {
            get
            {
                return starredPW;
            }
        }

        /// <summary>
        /// Returns the plain password, not the starred one.
        /// </summary>
        public string DangerousPassword
        {
            get
            {
                return Credentials.Password;
            }
        }

        /// <summary>
        /// This includes the correct password but SHOULD NOT BE SAVED. Use the FullStarred variant 
        /// if you need to save something because that's the connection
        /// string minus the password.
        /// </summary>
        public string FullDangerous
        {
            get
            {
                return fullDangerous;
            }
        }

        public string FullStarred
        {
            get
            {
                return fullStarred;
            }
        }

        public string FullForSerializing
        {
            get
            {
                if (String.IsNullOrEmpty(Credentials.Username) || FullDangerous.IndexOf("@") == -1)
                    return FullDangerous;
                int pwStart = FullDangerous.IndexOf(":", "mongodb://".Length);
                int pwEnd = FullDangerous.IndexOf("@");
                if (pwStart < pwEnd)
                {
                    string retVal = FullDangerous.Substring(pwEnd);
                    retVal = "mongodb://" + HAS_CREDS + retVal;
                    return retVal;
                }
                else
                {
                    throw new Exception("An error occured while saving the data source info!");
                }
            }

        }
        #endregion properties
    }
}
