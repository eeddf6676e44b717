using System;

namespace ElraNo.net.obteren.arrow.datasource
{
    /// <summary>
    /// A data source's provider (connector) can't be used.
    /// </summary>
    public class DataProviderException : Exception
    {
        /// <summary>What is wrong with the provider.</summary>
        public enum PROBLEM
        {
            /// <summary>The connector is not installed.</summary>
            NO_CONNECTOR
        }

        public DataProviderException(string provider, PROBLEM problem)
            : base(string.Format("Data provider {0}: {1}", provider, problem))
        {
            Provider = provider;
            Problem = problem;
        }

        /// <summary>The provider (full type or class) that can't be used.</summary>
        public string Provider { get; private set; }

        public PROBLEM Problem { get; private set; }
    }
}
