using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kailua.net.obteren.utils;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource {
    /// <summary>
    /// Designates a condition to filter data. The condition is either a Boolean "and" or Boolean "or" of the
    /// Operations below.
    /// </summary>
    public class Filter {
        /// <summary>
        /// A filter with a single operation.
        /// </summary>
        /// <param name="op"></param>
        public Filter(Operation op) {
            ops.Add(op);
        }

        /// <summary>
        /// Set filter to "all". Will return all values.
        /// </summary>
        public Filter() {}

        public Filter(IEnumerable<Operation> operations, bool isAnd) {
            IsAnd = isAnd;
            ops.AddRange(operations);
        }

        /// <summary>
        /// Will the filter return items matching all of the operations ("and") or any of the operations ("or")?
        /// </summary>
        public bool IsAnd { get; private set; }

        private readonly List<Operation> ops = new List<Operation>();

        /// <summary>
        /// The filter is either a "Boolean and"; all of these will be true; or a "Boolean or"; any of these will be true.
        /// In either case, the order of EVAL is not assured (so do not have one filter running a SQL command that might
        /// fail if another fails first).
        /// </summary>
        public List<Operation> Ops
        {
            get
            {
                return ops;
            }
        }

        /// <summary>
        /// A text version of the filter - used for debugging.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (ops.Count == 0)
                return "all";
            var filterText = new StringBuilder();
            for (var i = 0; i < ops.Count; i++) {
                if (i < ops.Count - 1)
                    filterText.Append(string.Format("{0} {1} ", ops[i], IsAnd ? "and" : "or"));
                else
                    filterText.Append(ops[i]);
            }
            return filterText.ToString();
        }

        /// <summary>
        /// One element in a filter: dataset x is less than 25.
        /// </summary>
        public class Operation {
            /// <summary>
            /// One element in a filter: dataset x equals some value.
            /// </summary>
            /// <param name="field"></param>
            /// <param name="opCode"></param>
            /// <param name="value"></param>
            public Operation(DatasetField field, FilterCondition.Condition.OPERATION opCode, object value) {
                Field = field;
                OpCode = opCode;
                Value = value;
            }

            /// <summary>
            /// The field to compare.
            /// </summary>
            /// <returns></returns>
            public DatasetField Field { get; private set; }

            /// <summary>
            /// The operation to compare the data with the Value.
            /// </summary>
            /// <returns></returns>
            public FilterCondition.Condition.OPERATION OpCode { get; private set; }

            /// <summary>
            /// The datatype of Value: <see cref="FilterCondition.Condition.DATA_TYPE"/>
            /// </summary>
            /// <returns></returns>
            public FilterCondition.Condition.DATA_TYPE Type { get; private set; }

            /// <summary>
            /// May be a System.Date, a decimal, or a System.String.
            /// </summary>
            public object Value {
                get {
                    return opValue;
                }
                private set {
                    opValue = value;
                    if (value is DateTime)
                        Type = FilterCondition.Condition.DATA_TYPE.DATE;
                    else if (value is decimal || value.GetType().IsPrimitive && !(value is bool))
                        Type = FilterCondition.Condition.DATA_TYPE.NUMERIC;
                    else {
                        Trap.trap(!(value is string));
                        Type = FilterCondition.Condition.DATA_TYPE.TEXT;
                    }
                }
            }

            /// <summary>
            /// The value is a string.
            /// </summary>
            public string TextValue
            {
                get
                {
                    return Value.ToString();
                }
            }

            /// <summary>
            /// The value is a number.
            /// </summary>
            public decimal NumberValue
            {
                get
                {
                    return Convert.ToDecimal(Value);
                }
            }

            /// <summary>
            /// The value is a date.
            /// </summary>
            public DateTime DateValue
            {
                get
                {
                    return (DateTime)Value;
                }
            }

            private object opValue;

            /// <summary>
            /// A text version of the operation - used for debugging.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                switch (Type) {
                    case FilterCondition.Condition.DATA_TYPE.DATE:
                        return string.Format("{0} {1} '{2}'", Field.Metadata.FullName, GetOpCodeText(OpCode), DateValue.ToString("yyyy-MM-dd"));
                    case FilterCondition.Condition.DATA_TYPE.NUMERIC:
                        return string.Format("{0} {1} {2}", Field.Metadata.FullName, GetOpCodeText(OpCode), NumberValue);
                    case FilterCondition.Condition.DATA_TYPE.TEXT:
                        return string.Format("{0} {1} '{2}'", Field.Metadata.FullName, GetOpCodeText(OpCode), TextValue);
                    default:
                        throw new ApplicationException("unknown type " + Type);
                }
            }

            private static readonly string[] compareText = new string[] { "", "equals", "does not equal", "is greater than", "is greater than or equal to", "is less than", "is less than or equal to",
            "begins with", "does not begin with", "ends with", "does not end with", "contains", "does not contain", "like", "not like"   };

            private static readonly FilterCondition.Condition.OPERATION[] compareOpCode = new FilterCondition.Condition.OPERATION[] { FilterCondition.Condition.OPERATION.CP_NONE, FilterCondition.Condition.OPERATION.CP_EQUAL, FilterCondition.Condition.OPERATION.CP_NOTEQUAL, FilterCondition.Condition.OPERATION.CP_GREATERTHAN, FilterCondition.Condition.OPERATION.CP_GREATERTHANEQUAL,
            FilterCondition.Condition.OPERATION.CP_LESSTHAN, FilterCondition.Condition.OPERATION.CP_LESSTHANEQUAL, FilterCondition.Condition.OPERATION.CP_STARTSWITH, FilterCondition.Condition.OPERATION.CP_NOTSTARTSWITH, FilterCondition.Condition.OPERATION.CP_ENDSWITH,
            FilterCondition.Condition.OPERATION.CP_NOTENDSWITH, FilterCondition.Condition.OPERATION.CP_CONTAINS, FilterCondition.Condition.OPERATION.CP_NOTCONTAINS, FilterCondition.Condition.OPERATION.CP_LIKE, FilterCondition.Condition.OPERATION.CP_NOTLIKE };

            /// <summary>
            /// Get an array of the text versions of the given opcode array.
            /// </summary>
            /// <param name="opCodes"></param>
            /// <returns></returns>
            public static string[] GetOpCodeText(FilterCondition.Condition.OPERATION[] opCodes) {
                var retList = new List<string>();
                foreach (var opCode in opCodes) {
                    for (var i = 0; i < compareOpCode.Length; i++) {
                        if (opCode == compareOpCode[i]) {
                            retList.Add(compareText[i]);
                            break;
                        }
                    }
                }
                return retList.ToArray();
            }

            /// <summary>
            /// Get the text version of the given opcode.
            /// </summary>
            /// <param name="opCode"></param>
            /// <returns></returns>
            public static string GetOpCodeText(FilterCondition.Condition.OPERATION opCode) {
                for (var i = 0; i < compareOpCode.Length; i++) {
                    if (opCode == compareOpCode[i])
                        return compareText[i];
                }
                throw new ApplicationException("unknown opcode " + opCode);
            }

            /// <summary>
            /// get a list of text opcodes.
            /// </summary>
            /// <returns></returns>
            public static string[] GetAllOpCodeText() {
                return compareText;
            }

            /// <summary>
            /// Get the opCode corresponding to the given text string.
            /// </summary>
            /// <param name="textString"></param>
            /// <returns></returns>
            public static FilterCondition.Condition.OPERATION GetOpCodeFromText(string textString) {
                for (var i = 0; i < compareText.Length; i++) {
                    if (textString == compareText[i])
                        return compareOpCode[i];
                }
                throw new ApplicationException("unknown text opcode " + textString);
            }
        }

    }
}
