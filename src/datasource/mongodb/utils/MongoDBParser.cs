/*
 * Turns a MongoDB shell-style query string into a MongoDBStatement for the wizard by matching its
 * collection, selected fields, sort fields and filter against a tree of MongoDBBaseNode metadata
 * nodes. Parse drives the work: MongoParser splits the query text, and searchTree looks up each
 * name it returns, first the collection from the model root and then the fields beneath that
 * collection node. The filter text is read as JSON by the BSON serializer, and only its $query
 * part is turned into a tree of Comparison groups and Operation leaves. MongoDBStatement and its
 * nested classes only hold that result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ObterenReportsDrivers.net.obteren.datasource.mongodb;
using MongoParser = ObterenReportsDrivers.net.obteren.datasource.mongodb.MongoParser;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace ElraNo.net.obteren.arrow.datasource.mongodb.utils
{
    public static class MongoDBParser
    {
        /// <summary>
        /// The collection must be resolved first, because the fields, sort keys and filter are all
        /// looked up under the collection node rather than the whole model.
        /// </summary>
        public static MongoDBStatement Parse(MongoDBBaseNode model, string query)
        {
            string function = 
                MongoParser.getFunctionName(query);

            // The name is lowered before comparing, so "mapReduce" and "MAPREDUCE" are both
            // rejected.
            if (function.ToLower() == "mapreduce")
                throw new NotImplementedException("We do not yet support MapReduce in the wizard.");

            MongoDBCollectionNode collection =
                getCollection(model, query);
            
            List<MongoDBPropertyNode> includedFields = 
                getIncludedFields(collection, query);
            
            List<orderbyNodePair> orderBys = 
                getOrderBys(collection, query);
            
            MongoDBStatement.Comparison filter = 
                getFilters(collection, query);

            return new MongoDBStatement(collection, includedFields, orderBys, filter);
        }

        private static MongoDBStatement.Comparison getFilters(MongoDBBaseNode model, string query)
        {
            string filters =
                MongoParser.getFunctionParameters(query).Trim();

            // At most one leading "(" and one trailing ")" are removed, so "({...})" becomes
            // "{...}".
            if (filters.StartsWith("("))
                filters = filters.Substring(1);

            if (filters.EndsWith(")"))
                filters = filters.Substring(0, filters.Length - 1);

            filters = filters.Trim();

            // The lookahead only matches whitespace followed by an even number of double quotes up
            // to the end, so spaces inside quoted strings survive while all others are dropped;
            // for example {"a b": 1} becomes {"a b":1}.
            filters =
                Regex.Replace(filters, @"\s+(?=(?:[^""]*""[^""]*"")*[^""]*$)", "");

            // A query with no parameters has no filter, and the statement's Filter is then null.
            if (filters == "")
                return null;

            char[] queryLogic = 
                filters.ToArray();

            // The brace count finds where the first top-level JSON object ends. For
            // {"$query":{"a":1}},{"b":1} the count falls back to zero after the 18th character, so
            // only {"$query":{"a":1}} is parsed and any later arguments are ignored. isInitialized
            // stays true until the first "{", so leading characters never stop the scan early.
            int numOpenBraces = 0;
            bool isInitialized = true;
            int curIndex = 0;
            
            foreach (char c in queryLogic)
            {
                if (c == '{')
                {
                    numOpenBraces++;
                    isInitialized = false;
                }
                else if (c == '}')
                {
                    numOpenBraces--;
                }

                curIndex++;

                if (!isInitialized && numOpenBraces == 0)
                {
                    //We have enough of the query to construct a parseable document.
                    break;
                }
            }

            string filter =
                filters.Substring(0, curIndex);
            MongoDBStatement.Comparison comp = 
                null;

            BsonDocument doc =
                BsonSerializer.Deserialize<BsonDocument>(filter);
            
            // Filters written without a $query wrapper produce no Comparison at all.
            if (!doc.Contains("$query"))
                return comp;

            doc = doc.GetElement("$query").Value.AsBsonDocument;

            foreach (BsonElement elem in doc)
            {
                // With a single $and or $or as the only element, its group becomes the root
                // itself; otherwise it is nested inside an AND root.
                if (elem.Name == "$and" || elem.Name == "$or")
                {
                    // the elements of $query all hold, so more than one is an and of them
                    if (comp == null && doc.ElementCount > 1)
                        comp = new MongoDBStatement.Comparison(true);
                    if (comp == null)
                        comp = comparisonBuilder(model, elem);
                    else
                        comp.Operations.Add(comparisonBuilder(model, elem));
                }
                else
                {

                    // Plain field conditions beside each other are implicitly joined by AND, so
                    // the first one creates the AND root.
                    if (comp == null)
                        comp = new MongoDBStatement.Comparison(true);
                    comp.Operations.Add(operationBuilder(model, elem));
                }
            }

            return comp;
            
        }
        
        /// <summary>
        /// Builds one AND or OR group from a $and or $or element. For
        /// {"$or":[{"a":1},{"b":{"$gt":2}}]} it returns an OR Comparison holding two Operations.
        /// Nested $and and $or entries recurse.
        /// </summary>
        private static MongoDBStatement.Comparison comparisonBuilder(MongoDBBaseNode model, BsonElement bElem)
        {
            bool isAnd = true;

            if (bElem.Name == "$or")
                isAnd = false;

            MongoDBStatement.Comparison comp = 
                new MongoDBStatement.Comparison(isAnd);

            // A non-array value yields a null group, which the caller adds or returns as it is.
            if (!bElem.Value.IsBsonArray)
            {
                //Not sure what to do in this condition.
                return null;
            }

            foreach (BsonValue value in bElem.Value.AsBsonArray)
            {
                if (!value.IsBsonDocument)
                    throw new Exception("Could not parse the filters. The array: " + bElem.Value.ToString() + "; contains some invalid members.");

                BsonDocument doc = value.AsBsonDocument;

                // Each array member must hold a single condition, because only doc.First() is read
                // below.
                if (doc.ElementCount > 1)
                    throw new Exception("Could not parse the filters. The document: " + bElem + "; may only contain one element.");
                if (doc.ElementCount < 1)
                    continue; //Ignore empty documents.

                if (doc.First().Name == "$and" || doc.First().Name == "$or")
                {
                    comp.Operations.Add(comparisonBuilder(model, doc.First()));
                }
                else
                {
                    comp.Operations.Add(operationBuilder(model, doc.First()));
                }
            }

            return comp;

        }

        /// <summary>
        /// Turns one field condition into a leaf. For {"age":{"$gt":30}} the inner key "$gt"
        /// becomes Op and 30 the value. A bare value such as {"name":"Bob"} gets the Op "equal to".
        /// </summary>
        private static MongoDBStatement.Operation operationBuilder(MongoDBBaseNode model, BsonElement bElem)
        {
            object value = "";

            if (bElem.Value.IsBsonDocument)
            {
                BsonDocument doc = bElem.Value.AsBsonDocument;

                // Any count other than one throws, including zero, because exactly one operator
                // and value pair is read.
                if (doc.ElementCount != 1)
                    throw new Exception("The comparison: " + doc.ToString() + "; must contain at least one element.");

                MongoDBPropertyNode prop = 
                    (MongoDBPropertyNode) searchTree(model, bElem.Name, typeof(MongoDBPropertyNode));

                value = doc.First().Value;

                // String values are wrapped in double quotes, so "Bob" is stored as "\"Bob\"",
                // while numbers and other BSON values are kept as BsonValue objects.
                if (doc.First().Value.IsString)
                    value = "\"" + value.ToString() + "\"";

                return new MongoDBStatement.Operation(prop, doc.First().Name, value);
            }
            else
            {
                MongoDBPropertyNode prop =
                    (MongoDBPropertyNode)searchTree(model, bElem.Name, typeof(MongoDBPropertyNode));

                value = bElem.Value;

                if (bElem.Value.IsString)
                    value = "\"" + value.ToString() + "\"";

                return new MongoDBStatement.Operation(prop, "equal to", value);
            }
        }
        
        /// <summary>
        /// Sort names that searchTree cannot resolve become pairs with a null node rather than
        /// being dropped; the order value is passed through unchanged from MongoParser.
        /// </summary>
        private static List<orderbyNodePair> getOrderBys(MongoDBBaseNode model, string query)
        {
            List<MongoParser.orderbyPair> orderBys = MongoParser.getOrderBy(query);

            List<orderbyNodePair> returnValue = new List<orderbyNodePair>();

            foreach (MongoParser.orderbyPair oBy in orderBys)
            {
                MongoDBPropertyNode node = 
                    searchTree(model, oBy.field, typeof(MongoDBPropertyNode)) as MongoDBPropertyNode;
                returnValue.Add(new orderbyNodePair(node, oBy.order));
            }

            return returnValue;
        }

        /// <summary>
        /// The selected fields come from the function parameters, and names that cannot be resolved
        /// add a null entry to the list.
        /// </summary>
        private static List<MongoDBPropertyNode> getIncludedFields(MongoDBBaseNode model, string query)
        {
            string fieldQuery = 
                MongoParser.getFunctionParameters(query);

            string[] selects = 
                MongoParser.getIncludedFields(fieldQuery);

            List<MongoDBPropertyNode> selectNodes = 
                new List<MongoDBPropertyNode>();

            foreach (string select in selects)
            {
                selectNodes.Add(
                    searchTree(model, select, typeof(MongoDBPropertyNode)) as MongoDBPropertyNode);
            }

            return selectNodes;
        }
        
        /// <summary>
        /// The search starts at the model root, and the result is null when no collection node's
        /// Text matches.
        /// </summary>
        private static MongoDBCollectionNode getCollection(MongoDBBaseNode model, string query)
        {
            string collection = 
                MongoParser.getCollectionName(query);

            return 
                searchTree(model, collection, typeof(MongoDBCollectionNode)) as MongoDBCollectionNode;

        }

        /// <summary>
        /// Depth-first search in which only nodes whose exact runtime type equals
        /// deepestNodeToCheck use up part of the dotted path; nodes of other types are passed
        /// through. For "address.city", a property node "address" strips its prefix, leaving "city"
        /// for its children. The first match in child order wins.
        /// </summary>
        private static MongoDBBaseNode searchTree(MongoDBBaseNode node, string nodeText, Type deepestNodeToCheck)
        {
            if (node.GetType() == deepestNodeToCheck)
            {
                if (node.Text == nodeText)
                    return node;
                // A typed node whose text is not a prefix of the path cuts off its whole subtree.
                if (!nodeText.StartsWith(node.Text + "."))
                    return null;
                nodeText = nodeText.Substring(node.Text.Length + 1);
            }

            foreach (MongoDBBaseNode child in node.Children)
            {
                MongoDBBaseNode foundNode =
                    searchTree(child, nodeText, deepestNodeToCheck);

                if (foundNode != null)
                    return foundNode;
            }

            return null;
        }

        public class orderbyNodePair
        {
            public MongoDBPropertyNode node;
            public int order;

            public orderbyNodePair(MongoDBPropertyNode node, int order)
            {
                this.node = node;
                this.order = order; 
            }
        }
    }

    /// <summary>
    /// Result of Parse. The properties cannot be reassigned after construction, and Filter is null
    /// when the query has no $query filter.
    /// </summary>
    public class MongoDBStatement
    {
        public MongoDBCollectionNode Collection { get; private set; }
        public IList<MongoDBPropertyNode> Selects { get; private set; }
        public IList<MongoDBParser.orderbyNodePair> OrderBys { get; private set; }
        public Comparison Filter { get; private set; }

        public MongoDBStatement(MongoDBCollectionNode collection, 
                                IList<MongoDBPropertyNode> selects, 
                                IList<MongoDBParser.orderbyNodePair> orderBys,
                                Comparison filter)
        {
            this.Collection = collection;
            this.Selects = selects;
            this.OrderBys = orderBys;
            this.Filter = filter;
        }
        
        /// <summary>
        /// The shared base lets a Comparison hold both leaf Operations and nested Comparisons.
        /// </summary>
        public class OperationBase
        {
            public OperationBase() { }
        }

        /// <summary>
        /// When IsAnd is true every entry in Operations must hold; when false (from $or) any one
        /// may hold. The parser fills Operations after construction.
        /// </summary>
        public class Comparison : OperationBase
        {
            public IList<OperationBase> Operations { get; private set; }
            public bool IsAnd { get; set; }

            public Comparison(bool isAnd)
            {
                this.IsAnd = isAnd;
                Operations = new List<OperationBase>();
            }
        }

        /// <summary>
        /// Either Property or Function is set, depending on which constructor is used. Op holds a
        /// MongoDB operator such as "$gt" or the text "equal to".
        /// </summary>
        public class Operation : OperationBase
        {
            public MongoDBPropertyNode Property { get; private set; }
            public FunctionProps Function { get; private set; }
            /// <summary>
            /// True only when the FunctionProps constructor was given a non-null function.
            /// </summary>
            public bool IsFunction { get { return this.Function != null; } }
            public string Op { get; private set; }
            public Object Value { get; private set; }

            public Operation(MongoDBPropertyNode property, string op, Object value)
            {
                this.Property = property;
                this.Op = op;
                this.Value = value;
            }

            public Operation(FunctionProps function, string op, Object value)
            {
                this.Function = function;
                this.Op = op;
                this.Value = value;
            }

            public class FunctionProps
            {
                public string Name { get; private set; }
                public MongoDBPropertyNode Property { get; private set; }
                public Object Value { get; private set; }

                public FunctionProps(string name, MongoDBPropertyNode property, Object value)
                {
                    this.Name = name;
                    this.Property = property;
                    this.Value = value;
                }
            }
        }
    }
}
