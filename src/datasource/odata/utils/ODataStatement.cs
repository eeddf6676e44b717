using Kailua.net.obteren.utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElraNo.net.obteren.arrow.datasource.odata.utils
{
    /// <summary>
    /// All data needed for a OData Query.
    /// </summary>
    public class ODataStatement
    {
        /// <summary>
        /// Base class for of all operations ODs support,
        /// </summary>
        public class OperationBase
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="OperationBase"/> class.
            /// </summary>
            public OperationBase()
            {
            }
        }

        /// <summary>
        /// Collection of operations joined by &quot;and&quot; or &quot;or&quot;.
        /// </summary>
        /// <seealso cref="net.obteren.arrow.datasource.odata.utils.ODataStatement.OperationBase" />
        public class Comparison : OperationBase
        {
            /// <summary>
            /// Gets the operations that could be combined as a unit. This forms the clause ()
            /// </summary>
            /// <value>
            /// The operations.
            /// </value>
            public IList<OperationBase> Operations { get; private set; }

            /// <summary>
            /// Gets or sets a value indicating whether these operations are joined by &quot;and&quot; or &quot;or&quot;.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is and; otherwise, <c>false</c>(&quot;or&quot;).
            /// </value>
            public bool IsAnd { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="Comparison"/> class.
            /// </summary>
            /// <param name="isAnd">if set to <c>true</c> to combine the operations elements with &quot;and&quot; (vs. &quot;or&quot;).</param>
            public Comparison(bool isAnd) : base()
            {
                IsAnd = isAnd;
                Operations = new List<OperationBase>();
            }
        }

        /// <summary>
        /// A comparison.
        /// </summary>
        /// <seealso cref="net.obteren.arrow.datasource.odata.utils.ODataStatement.OperationBase" />
        public class Operation : OperationBase
        {
            /// <summary>
            /// Gets the property we are evaluating.<para>
            /// Note - this is null when we are doing a function since the function string has all we need - that
            /// and OData only seems to ever generate one parameter filters.</para>
            /// </summary>
            /// <value>
            /// The property.
            /// </value>
            public ODataPropertyNodeBase Property { get; private set; }

            /// <summary>
            /// Gets the function.
            /// </summary>
            /// <value>
            /// The function.
            /// </value>
            public FunctionProps Function { get; private set; }

            /// <summary>
            /// Gets a value indicating whether this instance is a function.
            /// <para>
            /// Note - this is set whenever we have a function even if not used so we can recreate the Odata statment.</para>
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is function; otherwise, <c>false</c>.
            /// </value>
            public bool IsFunction
            {
                get { return Function != null; }
            }

            /// <summary>
            /// Gets the operation (=, gt, lt, ...).
            /// </summary>
            /// <value>
            /// The op.
            /// </value>
            public string Op { get; private set; }

            /// <summary>
            /// Gets the value we are comparing to. Since this can be a parameter ("${xxx}") or a property("OtherProperty") we use
            /// an object here.
            /// </summary>
            /// <value>
            /// The value.
            /// </value>
            public object Value { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="Operation"/> class.
            /// </summary>
            /// <param name="property">The property.</param>
            /// <param name="op">The operation string.</param>
            /// <param name="value">The value.</param>
            /// <returns></returns>
            public Operation(ODataPropertyNodeBase property, string op, object value)
            {
                this.Property = property;
                this.Op = op;
                this.Value = value;
            }
            /// <summary>
            /// Initializes a new instance of the <see cref="Operation"/> class.
            /// </summary>
            /// <param name="property">The property.</param>
            /// <param name="op">The operation.</param>
            /// <param name="value">The value.</param>
            /// <returns></returns>
            public Operation(FunctionProps function, string op, object value)
            {
                this.Function = function;
                this.Op = op;
                this.Value = value;
            }

            /// <summary>
            /// Function operations on a property.
            /// </summary>
            /// <seealso cref="net.obteren.arrow.datasource.odata.utils.ODataStatement.Operation" />
            public class FunctionProps
            {
                /// <summary>
                /// Gets the name of the function. This includes the &quot;(property,value)&quot; at the end since only some
                /// functions take 2 parameters (startwith does not).
                /// </summary>
                /// <value>
                /// The name.
                /// </value>
                public string Name { get; private set; }

                /// <summary>
                /// Gets the property.
                /// </summary>
                /// <value>
                /// The property.
                /// </value>
                public ODataPropertyNodeBase Property { get; private set; }

                /// <summary>
                /// Gets the value.
                /// </summary>
                /// <value>
                /// The value.
                /// </value>
                public object Value { get; private set; }

                /// <summary>
                /// Initializes a new instance of the <see cref="FunctionProps"/> class.
                /// </summary>
                /// <param name="name">The name of the function (startwith, not, ...)</param>
                /// <param name="property">The property being compared.</param>
                /// <param name="value">The value being compared.</param>
                public FunctionProps(string name, ODataPropertyNodeBase property, object value)
                {
                    Name = name;
                    Property = property;
                    Value = value;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ODataStatement"/> class.
        /// </summary>
        /// <param name="resource">The resource (which stores table etc.).</param>
        /// <param name="selects">The List of selects (what columns the data will have).</param>
        /// <param name="orderBys">The List of filter statements (order by) (order by).</param>
        /// <param name="filter">The comparison.</param>
        public ODataStatement(ODataEntitySetNodeBase resource, IList<ODataPropertyNodeBase> selects, IList<ODataPropertyNodeBase> orderBys, Comparison filter)
        {
            Resource = resource;
            Selects = selects;
            OrderBys = orderBys;
            Filter = filter;
        }

        /// <summary>
        /// Gets a resource (&quot;Customer&quot;, &quot;Customers&quot;, &quot;Customers&quot;('id'),  ...) from which we are querying.
        /// </summary>
        /// <value>
        /// The resource.
        /// </value>
        public ODataEntitySetNodeBase Resource { get; private set; }

        /// <summary>
        /// Gets the list of selections (&quot;Name&quot;, ...).
        /// </summary>
        /// <value>
        /// The selects.
        /// </value>
        public IList<ODataPropertyNodeBase> Selects { get; private set; }

        /// <summary>
        /// Gets the list of properties to order by.
        /// </summary>
        /// <value>
        /// The order bys.
        /// </value>
        public IList<ODataPropertyNodeBase> OrderBys { get; private set; }

        /// <summary>
        /// Gets a nested (in parenthesis) set of comparisons (&quot;and&quot; or &quot;or&quot;).
        /// </summary>
        /// <value>
        /// The filter.
        /// </value>
        public Comparison Filter { get; private set; }
    }
}
