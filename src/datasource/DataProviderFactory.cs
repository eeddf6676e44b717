/*
 * Keeps one static map from each provider factory's UniqueName to that factory, built once when
 * the class is first used. A saved full-type name can then be turned back into the factory that
 * reads that kind of data source.
 */
using System;
using System.Collections.Generic;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.json;
using ElraNo.net.obteren.arrow.datasource.mongodb;
using ElraNo.net.obteren.arrow.datasource.odata;
using ElraNo.net.obteren.arrow.datasource.rdl;
using ElraNo.net.obteren.arrow.datasource.xml.saxon;
using ElraNo.net.obteren.arrow.datasource.xml.xpath1;

namespace ElraNo.net.obteren.arrow.datasource
{
    /// <summary>
    /// The registry of the data provider factories, keyed by the UniqueName each gives.
    /// </summary>
    public static class DataProviderFactory
    {
        private static readonly Dictionary<string, IDataProviderFactory> factories = Create();

        private static Dictionary<string, IDataProviderFactory> Create()
        {
            var all = new IDataProviderFactory[]
            {
                new AdoDataProviderFactory(), new AdoSchemaDataProviderFactory(), new DotNetXmlDataProviderFactory(),
                new SaxonDataProviderFactory(), new JsonProviderFactory(), new ODataProviderFactory(),
                new MongoDBProviderFactory(), new RdlDataProviderFactory(), new salesforce.SFDataProviderFactory()
            };
            var map = new Dictionary<string, IDataProviderFactory>();
            // The indexer, unlike Add, lets a later factory with the same UniqueName replace an
            // earlier one instead of throwing.
            foreach (IDataProviderFactory factory in all)
                map[factory.UniqueName] = factory;
            return map;
        }

        /// <summary>
        /// The factory with this UniqueName (the "full-type" saved with a data source); null if none.
        /// </summary>
        public static IDataProviderFactory GetFactory(string name)
        {
            IDataProviderFactory factory;
            // The null check comes first because TryGetValue throws on a null key. For example,
            // GetFactory("SFDataSourceInfo") returns the SFDataProviderFactory, and an unknown
            // name returns null.
            return name != null && factories.TryGetValue(name, out factory) ? factory : null;
        }
    }
}
