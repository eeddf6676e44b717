/*
 * Builds the value lists that a template variable offers for selection: either all values for a
 * choose list, or the matches for a typed search. GetSelectedFromList filters the cached
 * ActiveAllowedValues in memory when ActiveAllowedHoldsAll says that cache is complete. Otherwise
 * it builds a query and calls GetSelectedData, which runs the query through a
 * DataSourceHandlerBase and records on the variable whether every row fit within the limit.
 * GetDateRange turns a short period tag into a start date and an exclusive end date. MatchOpCodes
 * checks a filter's operations against an expected list of operation codes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Kailua.net.obteren.utils;
using net.obteren.env;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.schedule;

namespace ElraNo.net.obteren.arrow.businessintelligence
{
    /// <summary>
    /// Get the possible values for a select, either for the list for a choose or the results for a typed in search.
    /// </summary>
    public class SelectResultsUtilities
    {
        public const int MAX_NUM_SELECT_COMBO_LIST = 50;
        /// <summary>
        /// Row caps used as maxRows. GetSelectedFromList passes the tree cap, so its query asks for
        /// up to 10001 rows.
        /// </summary>
        public const int MAX_NUM_SELECT_TREE = 10000;

        /// <summary>
        /// Returns up to maxRows value/text pairs for var's dataset, queried through the profile
        /// named by var.Datasource. A non-null filter is applied by making it the variable's active
        /// value and active filter, then handing the handler a variable list with var moved to the
        /// end. The flags this sets on var, ActiveSearchResultsHasAll and ActiveAllowedHoldsAll,
        /// are what let GetSelectedFromList skip the data source next time.
        /// </summary>
        public static List<VariableValuePair> GetSelectedData(DataSourceProfileCollection profiles, List<TemplateVar> allVariables,
            TemplateVar var, string datasetSelect, int maxRows, bool colZeroOnly, Filter filter)
        {
            if (var == null)
                return new List<VariableValuePair>();
            
            List<TemplateVar> replacementVars = null;
            if (filter != null)
            {
                replacementVars = new List<TemplateVar>();
                replacementVars.AddRange(allVariables);
                // Removing var first keeps it from appearing twice once it is re-added below.
                if (replacementVars.Contains(var))
                    replacementVars.Remove(var);
                var.ActiveValue = var.ActiveFilter = filter;
                replacementVars.Add(var);
            }

            var profile = profiles.FindByName(var.Datasource);
            if (profile == null)
                throw new DataSourceException(string.Format("Could not find datasource {0} used by variable {1}", var.Datasource, var.Name), 8);
            // The handler gets the filtered list when a filter is given, otherwise allVariables,
            // or an empty list when both are null.
            using (var handler = new DataSourceHandlerBase(new global::net.obteren.tags.BaseTag[0],
                                           profile, replacementVars ?? allVariables ?? new List<TemplateVar>()))
            {
                // One row more than maxRows is requested so that truncation can be detected: with
                // maxRows 50 the query asks for 51, and getting 51 rows back means the result is
                // incomplete.
                string source = profile.DataSourceInfo.SelectTopN(datasetSelect, maxRows + 1);
                object[][] vals = handler.EvaluateSelectAll(source, var);
                // A null result is treated as a complete but empty result.
                if (vals == null)
                {
                    var.ActiveSearchResultsHasAll = true;
                    return new List<VariableValuePair>();
                }
                var.ActiveSearchResultsHasAll = vals.Length <= maxRows;
                // Only an unfiltered result may mark the variable's allowed values as complete,
                // since a filtered set would miss the values the filter excluded.
                if (filter == null || filter.Ops.Count == 0)
                    var.ActiveAllowedHoldsAll = var.ActiveSearchResultsHasAll;

                var list = new List<VariableValuePair>();
                if (colZeroOnly)
                {
                    // Value and text both come from column 0; the extra probe row is cut off
                    // below.
                    list.AddRange(vals.Select(x => new VariableValuePair(x[0], x[0].ToString())).ToList());
                    if (list.Count > maxRows)
                        list.RemoveRange(maxRows, list.Count - maxRows);
                }
                else
                {
                    string format;
                    // Without a dataset format, the text lists every column separated by "; ". For
                    // three columns the loop builds "{0}; {1}; {2}; " and then drops the trailing
                    // separator.
                    if (!string.IsNullOrEmpty(var.Dataset.SelectAllFormat))
                        format = var.Dataset.SelectAllFormat;
                    else
                    {
                        var sbuf = new StringBuilder();
                        for (int i = 0; i < vals[0].Length; i++)
                            sbuf.Append("{" + i + "}; ");
                        sbuf.Remove(sbuf.Length - 2, 2);
                        format = sbuf.ToString();
                    }

                    // The pair's value comes from the row column at the position of the first
                    // field that has metadata and is a primary key. Column 0 is used when no field
                    // qualifies.
                    int primary = 0;
                    for (int i = 0; i < var.Dataset.Fields.Count; i++)
                        if (var.Dataset.Fields[i].Metadata != null)
                            if (var.Dataset.Fields[i].PrimaryKey)
                            {
                                primary = i;
                                break;
                            }

                    foreach (var t in vals)
                    {
                        string str;
                        try
                        {
                            // A format that does not fit the row, such as one naming more columns
                            // than the row has, throws, and the text falls back to column 0.
                            str = string.Format(format, t);
                        }
                        catch (Exception)
                        {
                            str = t[0].ToString();
                        }
                        list.Add(new VariableValuePair(t[primary], str));
                        // maxRows is a local copy counted down once per row, so at most maxRows
                        // pairs are added and the probe row is dropped. With maxRows 2, the second
                        // row brings the count to 0 and stops the loop.
                        if (--maxRows <= 0)
                        {
                            Trap.trap();
                            break;
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Get the dates that are represented by the tag.
        /// </summary>
        /// <param name="tag">tag is D:a23, D:t, W:0, M:a1, or Y:-1</param>
        public static bool GetDateRange(string tag, out DateTime start, out DateTime end)
        {
            // Both dates start as today at midnight, so a null tag returns false with start equal
            // to end.
            end = start = DateTime.Now.Date;
            if (tag == null)
                return false;

            Trap.trap();
            // The tag must be a period letter and a value separated by ':'. The value is 't' for
            // the current period so far, 'a' plus a 1-based number, or a signed offset from the
            // current period.
            string[] tags = tag.Split(new [] {':'}, StringSplitOptions.RemoveEmptyEntries);
            bool after = (tags[1][0] == 'a');
            bool today = (tags[1][0] == 't');
            int offset = 0;
            if (!today)
                offset = int.Parse(after ? tags[1].Substring(1) : tags[1]);
            // 'a' numbers are 1-based, so one is subtracted: "D:a23" gives offset 22 and "M:a1"
            // gives 0.
            if (after)
                offset--;
            switch (tags[0][0])
            {
                // Day: with 'a' the offset counts from the first of the current month, so "D:a23"
                // is the 23rd. Otherwise the offset is relative to today, so "D:-1" is yesterday
                // and "D:t" is today. end is always the following day.
                case 'D' :
                    if (after)
                        start = start.AddDays(-(start.Day - 1));
                    start = start.AddDays(offset);
                    end = start.AddDays(1);
                    break;

                case 'W' :
                    // get current first day of the week in the culture set. Change it if you want another first day.
			        CultureInfo ci = Thread.CurrentThread.CurrentCulture;
			        DayOfWeek fdow = ci.DateTimeFormat.FirstDayOfWeek;
			        // Steps back to the culture's first day of the week. If today is Wednesday and
			        // Sunday comes first, (3 - 0 + 7) % 7 = 3 days back; with Monday first, (3 - 1
			        // + 7) % 7 = 2. The offset then moves whole weeks, and 'a' only takes one off
			        // the number.
			        start = start.AddDays(-(((int) start.DayOfWeek - (int) fdow + 7) % 7));
			        start = start.AddDays(offset * 7);
			        end = start.AddDays(7);
                    break;

                case 'M' :
                    // Month: start becomes the first of this month. 't' ends at tomorrow, giving
                    // month to date. 'a' first moves to January, so "M:a3" is March of this year;
                    // otherwise "M:-1" is last month.
                    start = start.AddDays(-(start.Day - 1));
                    if (today)
                    {
                        Trap.trap();
                        end = DateTime.Now.Date.AddDays(1);
                    }
                    else
                    {
                        if (after)
                        {
                            Trap.trap();
                            start = start.AddMonths(-(start.Month - 1));
                        }
                        start = start.AddMonths(offset);
                        end = start.AddMonths(1);
                    }
                    break;

                case 'Q' :
                    start = start.AddDays(-(start.Day - 1));
                    // Backs up to the first month of the quarter: in May, (5 - 1) % 3 = 1 month
                    // back, to April. With 'a', offsets count quarters from January, so "Q:a2"
                    // runs from April 1 to July 1.
                    start = start.AddMonths(-((start.Month - 1) % 3));
                    if (today)
                    {
                        Trap.trap();
                        end = DateTime.Now.Date.AddDays(1);
                    }
                    else
                    {
                        if (after)
                            start = start.AddMonths(-(start.Month - 1));
                        else
                            Trap.trap();
                        start = start.AddMonths(offset * 3);
                        end = start.AddMonths(3);
                    }
                    break;

                case 'Y' :
                    // Year: start becomes January 1. 't' ends at tomorrow for year to date;
                    // otherwise the offset moves whole years, so "Y:-1" is last year.
                    start = start.AddDays(-(start.Day - 1));
                    start = start.AddMonths(-(start.Month - 1));
                    if (today)
                    {
                        end = DateTime.Now.Date.AddDays(1);
                    }
                    else
                    {
                        start = start.AddYears(offset);
                        end = start.AddYears(1);
                    }
                    break;

                // Any other period letter leaves start and end at today and reports failure.
                default:
                    Trap.trap();
                    return false;
            }
            // end is exclusive: it is the first day after the range.
            return true;
        }

        /// <summary>
        /// If the values of opCodes is the same as the op codes in activeFilter. If opCodes is null, we set opCodes to the codes found in the filter.
        /// We also return the initial values.
        /// </summary>
        public static void MatchOpCodes(Filter activeFilter, ref IList<ObterenInterfaces.net.obteren.datasource.FilterCondition.Condition.OPERATION> opCodes, out List<object> initValues, out List<string> columns)
        {
            // Outputs start empty, so a null filter returns empty lists and leaves opCodes
            // untouched.
            initValues = new List<object>();
            columns = new List<string>();
            if (activeFilter == null)
                return;
            if (opCodes == null)
            {
                // we have an active filter but no opCodes, so that's what we want.
                opCodes = new List<ObterenInterfaces.net.obteren.datasource.FilterCondition.Condition.OPERATION>();
                foreach (var op in activeFilter.Ops)
                {
                    columns.Add(op.Field.Metadata.FullName);
                    opCodes.Add(op.OpCode);
                    initValues.Add(op.Value);
                }
                return;
            }
            // A count mismatch returns the empty lists, not null, which differs from the null
            // outputs of an opcode mismatch below.
            if (opCodes.Count != activeFilter.Ops.Count)
                return;
            int i = 0;
            foreach (var op in activeFilter.Ops)
            {
                // Operations are compared by position. The first differing code sets both outputs
                // to null and discards the entries already gathered. When all codes match, columns
                // and initValues hold each operation's field full name and value, in filter order.
                if (opCodes[i] != op.OpCode)
                {
                    columns = null;
                    initValues = null;
                    break;
                }
                columns.Add(op.Field.Metadata.FullName);
                initValues.Add(op.Value);
                i++;
            }
        }
        
        /// <summary>
        /// Returns the choices for var, or the ones matching searchValue, and stores any queried
        /// result in var.ActiveAllowedValues. An empty searchValue means all values.
        /// </summary>
        public static List<VariableValuePair> GetSelectedFromList(DataSourceProfileCollection profiles, List<TemplateVar> allVars, TemplateVar var, string searchValue)
        {
            // if called by static choose the search value is null and we are going to search for everything.
            bool isStatic = string.IsNullOrEmpty(searchValue);

            if (var.ActiveAllowedHoldsAll)
            {
                Trap.trap(isStatic);           // should have it
                List<VariableValuePair> values;
                // The static case returns the cached list itself, so the sort below reorders
                // var.ActiveAllowedValues in place; the search case works on a new list.
                if (isStatic)
                    values = var.ActiveAllowedValues;
                else
                {
                    // right now we only allow "*" with search.
                    string reg = searchValue + (searchValue.IndexOf('*') == -1 ? "*" : "");
                    reg = Kailua.net.obteren.utils.StringUtils.ConvertExcelWildToRegExp(reg, true);

                    var searchRegex = new Regex("^" + reg, RegexOptions.Singleline | RegexOptions.IgnoreCase);

                    values = var.ActiveAllowedValues.Where(itemOn => searchRegex.Match(itemOn.Text).Success).ToList();
                }
                
                // now sort it by the setting.
                switch (var.ActiveSort)
                {
           		    // Any other sort order keeps the list's existing order.
           		    case ObterenInterfaces.net.obteren.datasource.FilterBase.SORT_ORDER.SORT_ORDER_ALPHABETIC:
           		        values.Sort((a, b) => a.Text.CompareTo(b.Text));
           		        break;

           		    case ObterenInterfaces.net.obteren.datasource.FilterBase.SORT_ORDER.SORT_ORDER_INV_ALPHABETIC:
           		        values.Sort((a, b) => b.Text.CompareTo(a.Text));
           		        break;
           	    }
           	    return values;
            }
            Trap.trap();

            var profile = profiles.FindByName(var.Datasource);
			
			string sel;
			Filter searchFilter;
			// Without complete cached values a query is built. An unsorted static list uses the
			// dataset's own select; otherwise SelectItem on the profile builds one for var.
			if (isStatic)
            {
                Trap.trap();
                if (var.ActiveSort == ObterenInterfaces.net.obteren.datasource.FilterBase.SORT_ORDER.SORT_ORDER_NONE)
                {
                    Trap.trap();
                    sel = var.Dataset.Select;
                }
                else
                {
                    Trap.trap();
				    sel = profile.DataSourceInfo.SelectItem(var);
                }
				searchFilter = null;
            }
            else
            {
                Trap.trap();
				// replace the "*" with the Sql equivalent.
                searchValue = StringUtils.ConvertExcelWildToSqlSelect(searchValue, true);
                // The search becomes one CP_CONTAINS operation per dataset field, using the SQL
                // form of the wildcard text. Because this filter has operations, GetSelectedData
                // leaves ActiveAllowedHoldsAll unchanged for a search.
                searchFilter = new Filter(var.Dataset.Fields.Select(fieldOn => new Filter.Operation(fieldOn, ObterenInterfaces.net.obteren.datasource.FilterCondition.Condition.OPERATION.CP_CONTAINS, searchValue)).ToArray(), false);
				sel = profile.DataSourceInfo.SelectItem(var);
			}
            
            // so we want to search for all results.
            var.ActiveAllowedValues = GetSelectedData(profiles, allVars, var, sel, SelectResultsUtilities.MAX_NUM_SELECT_TREE, false, searchFilter);
            // The result, capped at MAX_NUM_SELECT_TREE rows, replaces the cached values, even for
            // a search.
            return var.ActiveAllowedValues;
        }
    }
}
