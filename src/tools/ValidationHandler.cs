/*
 * Checks a template's tags against their data sources by walking them in document order as if
 * running the document, and reports each problem through the errorMessage event as an error or a
 * warning. RunValidator opens one handler per profile, then for each tag picks its data source,
 * has that source check the tag, lets ValidateTagVariables evaluate it, and checks that opening
 * and closing tags pair up. The two methods share per-source goodVars and emptyVars, a list of set
 * and text variables, and a stack of if results that decides whether a variable definition is
 * evaluated. okToContinue is polled before each tag and can stop the run, and the handlers that
 * were opened are closed in the finally block.
 */
namespace ElraNo.net.obteren.arrow.tools
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml.XPath;
    using ElraNo.Resources;
    using log4net;
    using ElraNo.net.obteren.arrow.data_objects;
    using ElraNo.net.obteren.arrow.datasource;
    using ElraNo.net.obteren.arrow.schedule;
    using global::net.obteren.datasource;
    using global::net.obteren.env;
    using Kailua.net.obteren.utils;
    using global::net.obteren.tags;
    using System.Data;
    
    
    public class ValidationHandler
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ValidationHandler));

        // tag types as returned by getXmlType()
        private const int TAG_ELSE = 1;
        private const int TAG_FOREACH_END = 2;
        private const int TAG_IF_END = 3;
        private const int TAG_LINK_END = 4;
        private const int TAG_FOREACH = 6;
        private const int TAG_IF = 8;
        private const int TAG_LINK = 10;
        private const int TAG_QUERY = 11;
        private const int TAG_SET = 12;
        private const int TAG_TEXTVAR = 14;
        private const int TAG_SWITCH = 21;
        private const int TAG_SWITCH_END = 22;
        private const int TAG_CASE = 23;
        private const int TAG_DRILLDOWN = 24;
        private const int TAG_DRILLDOWN_END = 25;

        // DataSourceException sub type for a failed connection
        private const int SUBTYPE_CONNECTION = 8;

        /// <summary>
        /// Receives the zero-based count of tags visited so far, once before each tag; returning
        /// false ends RunValidator early, and the handlers are still closed.
        /// </summary>
        public delegate bool ContinueValidation(int index);

        public enum ERROR_LEVEL
        {
            ERROR,
            WARNING
        }

        /// <summary>
        /// tag is null when the message concerns a data source profile whose handler could not be
        /// built rather than a single tag.
        /// </summary>
        public delegate void ValidationError(TagPosition tag, string errorMessage, ERROR_LEVEL level);

        /// <summary>
        /// Optional; with no handler attached the whole tag list is validated.
        /// </summary>
        public event ContinueValidation okToContinue;

        /// <summary>
        /// Each problem found is sent here, and the walk goes on after each report, so one run can
        /// raise many messages.
        /// </summary>
        public event ValidationError errorMessage; 

        /// <summary>
        /// Each profile gets its own handler in RunValidator, keyed by its name, with a null name
        /// stored under the empty string.
        /// </summary>
        private readonly DataSourceProfileCollection profiles;

        /// <summary>
        /// Template variables at document scope; a select that refers to one of these names is
        /// never flagged as using a missing variable.
        /// </summary>
        private readonly TemplateVar[] docVars;

        /// <summary>
        /// Tags in document order; the position of a tag in this array is the number shown in the
        /// self-reference, missing-variable and unclosed-tag messages.
        /// </summary>
        private readonly TagPosition[] stack;

        public ValidationHandler(DataSourceProfileCollection profiles, TemplateVar[] docVars, TagPosition[] stack)
        {
            this.profiles = profiles;
            this.docVars = docVars;
            this.stack = stack;
        }

        /// <summary>
        /// Walks the tag list once; an exception raised while handling one tag is caught and
        /// reported against that tag, so the walk continues with the next one.
        /// </summary>
        public void RunValidator()
        {
            #region trace
            if (log.IsDebugEnabled)
            {
                log.Debug("validating template");
            }
            #endregion // trace

            // create a hash of all the tables/xml/sp/etc so we can dynamically add new datasources as we go, as well as a list of the vars we have loaded so far.
            Dictionary<String, DataSourceVars> dataSourceVars = new Dictionary<String, DataSourceVars>();

            // keep track of data sources that we know are bad so we don't tag them multiple times with each tag.
            List<String> badDataSourceList = new List<String>();
            // The finally block closes the handlers on every exit, including the early return when
            // okToContinue answers false.
            try
            {
                // load the handlers from the profiles
                foreach (DataSourceProfile dsp in this.profiles)
                {
                    DataSourceHandlerBase handler = null;
                    try
                    {
                        dsp.DataSourceInfo.ResetConnection();
                        handler = new DataSourceHandlerBase(new BaseTag[0], dsp, docVars);
                        // Dictionary.Add throws on a second profile with the same name, or a
                        // second unnamed one; that lands in the catch below, which closes the new
                        // handler and marks the name as bad.
                        dataSourceVars.Add(dsp.Name ?? "", new DataSourceVars(dsp, handler));
                    }
                    catch (Exception e)
                    {
                        if (handler != null)
                            handler.Close();
                        #region trace
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("build datasource handlers", e);
                        }
                        #endregion // trace
                        // Names in this list suppress the missing-datasource error for each tag
                        // that uses that profile, so a broken profile is reported once here rather
                        // than again for every tag.
                        badDataSourceList.Add(dsp.Name);
                        errorMessage(null, e.Message, ERROR_LEVEL.ERROR);
                    }
                }

                // look through all the tags as if we are executing the document - evaluating ifs and fors as we go.
                List<TagPosition> nested = new List<TagPosition>();		// list of fors, links and ifs we havn't terminated
                // tempVars holds names created by set and text variable tags; selects may use them
                // whatever data source they belong to.
                List<String> tempVars = new List<String>();		// list of vars added by for statements that are currently active.
                int progressIndex = 0;
                // One entry per if being evaluated, true when its test held or could not be
                // evaluated; else flips the top entry and the end of the if pops it.
                Stack<Boolean> ifStack = new Stack<bool>();
                foreach (TagPosition pos in this.stack)
                {
                    try
                    {
                        if (okToContinue != null)
                        {
                            // progressIndex is incremented only when an okToContinue handler is
                            // attached.
                            if (!okToContinue(progressIndex++))
                            {
                                return;
                            }
                        }

                        // see if the tag failed to parse and spit out an exception.
                        Exception ex = pos.Tag.getData() as Exception;
                        // A tag that failed to parse is reported, but it still goes through the
                        // checks below.
                        if (ex != null)
                        {
                            if (errorMessage != null)
                                errorMessage(pos, string.Format("Error parsing tag: {0}", ex.Message), ERROR_LEVEL.ERROR);
                        }

                        // figure out the datasource and variable this tag reads and ensure it is not "use"ing an undefined datasource.
                        // some tags attach to a datasource using their parent (for/link/if)
                        string ds;
                        // End, else and case tags name no data source of their own, so they take
                        // the one of the innermost open tag of the matching type; when no such tag
                        // is open, ds is null and the tag gets no dsv.
                        switch (pos.Tag.getXmlType())
                        {
                            case TAG_FOREACH_END:
                                ds = GetParentDatasourceName(nested, typeof (ForEachTag));
                                break;
                            case TAG_ELSE:
                            case TAG_IF_END:
                                ds = GetParentDatasourceName(nested, typeof (IfTag));
                                break;
                            case TAG_LINK_END:
                                ds = GetParentDatasourceName(nested, typeof (LinkTag));
                                break;
                            case TAG_DRILLDOWN_END:
                                ds = GetParentDatasourceName(nested, typeof (DrillDownTag));
                                break;
                            case TAG_SWITCH_END:
                            case TAG_CASE:
                                ds = GetParentDatasourceName(nested, typeof (SwitchTag));
                                break;
                            default:
                                // A tag with no data source name looks up the profile stored under
                                // the empty name, that is an unnamed profile.
                                ds = pos.Tag.getDatasource() ?? "";
                                break;
                        }

                        DataSourceVars dsv = (ds != null && dataSourceVars.ContainsKey(ds)) ? dataSourceVars[ds] : null;
                        TagAttributes tagAttr = DataSourceTags.getTagAttr(DataSourceTags.tagAttrs, pos.Tag.getXmlType());
                        // Only tags whose attributes say they use a data source are reported, and
                        // names already known to be bad are skipped.
                        if (dsv == null && tagAttr.isUseDatasource() && !badDataSourceList.Contains(ds ?? ""))
                        {
                            if (errorMessage != null)
                                errorMessage(pos, string.Format(GlobalStrings.ValidationHandler_MissingDatasource, pos.Tag.getDatasource()), ERROR_LEVEL.ERROR);
                        }

                        // error - case with no switch
                        if (pos.Tag is CaseTag && dsv == null)
                        {
                            if (errorMessage != null)
                                errorMessage(pos, GlobalStrings.ValidationHandler_CaseMustBeInSwitch, ERROR_LEVEL.ERROR);
                            // continue skips the self-reference and nesting checks below as well,
                            // so an orphan case leaves nested unchanged.
                            continue;
                        }

                        if (dsv != null)
                        {
                            #region validate tag
                            bool proceedChecks = true;
                            try
                            {
                                // The data source's own syntax check; when it throws, variable
                                // checks and evaluation are skipped for this tag.
                                dsv.profile.DataSourceInfo.EngineDataSource.Datasource.validateTag(pos.Tag);
                            }
                            catch (Exception e2)
                            {
                                #region trace
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug("validate tag", e2);
                                }
                                #endregion // trace
                                if (errorMessage != null)
                                    errorMessage(pos, e2.Message, ERROR_LEVEL.ERROR);
                                proceedChecks = false;
                            }
                            if (proceedChecks)
                            {
                                // handle non-variables
                                switch (pos.Tag.getXmlType())
                                {
                                    // Inverting the top result makes the tags after else count as
                                    // live exactly when the if test was false.
                                    case TAG_ELSE:
                                        if (ifStack.Count > 0)
                                            ifStack.Push(!ifStack.Pop());
                                        break;
                                    case TAG_IF_END:
                                        if (ifStack.Count > 0)
                                            ifStack.Pop();
                                        break;
                                    case TAG_FOREACH_END:
                                    case TAG_LINK_END:
                                    case TAG_SWITCH_END:
                                    case TAG_DRILLDOWN_END:
                                        // skip bottom parts
                                        break;
                                    default:
                                        // Only tags other than else and the end tags reach
                                        // ValidateTagVariables; its result decides whether the tag
                                        // is queued on the handler.
                                        proceedChecks = ValidateTagVariables(pos, dsv, ifStack, tempVars);
                                        break;
                                }
                            }
                            #endregion // checks
                            if (proceedChecks)
                            {
                                // add to the data source
                                try
                                {
                                    // Queued tags are there when later tags are evaluated on this
                                    // handler; a failure to queue is only logged, never reported.
                                    dsv.handler.AddTagForEvaluate(pos.Tag);
                                }
                                catch (Exception e2)
                                {
                                    #region trace
                                    if (log.IsDebugEnabled)
                                    {
                                        log.Debug("add tag to datasource", e2);
                                    }
                                    #endregion // trace
                                }
                            }
                        }

                        // validate all new stuff added
                        switch (pos.Tag.getXmlType())
                        {
                            case TAG_FOREACH:
                            case TAG_QUERY:
                            case TAG_SWITCH:
                                // var def can't include the variable it creates
                                string n = pos.Tag.getNode();
                                // v matches a bare reference such as ${row}, v2 a member reference
                                // such as ${row.id}; a tag with var="row" whose select contains
                                // ${row.id} is reported as referring to itself.
                                string v = "${" + pos.Tag.getAttribute("var") + "}";
                                string v2 = "${" + pos.Tag.getAttribute("var") + ".";
                                if (n != null && (n.IndexOf(v) != -1 || n.IndexOf(v2) != -1))
                                {
                                    errorMessage(pos, string.Format(GlobalStrings.ValidationHandler_SelfReferVar, pos.Tag.getAttribute("var"), Array.IndexOf(stack, pos)), ERROR_LEVEL.ERROR);
                                }
                                break;
                        }

                        // verify the nested stuff matches
                        int precType = nested.Count == 0 ? -1 : nested[nested.Count - 1].Tag.getXmlType();
                        switch (pos.Tag.getXmlType())
                        {
                            case TAG_FOREACH:
                            case TAG_IF:
                            case TAG_LINK:
                            case TAG_SWITCH:
                            case TAG_DRILLDOWN:
                                // Only these five opening types are ever put on nested; else and
                                // case are not.
                                nested.Add(pos);
                                break;
                            case TAG_FOREACH_END:
                                if (nested.Count > 0 && precType == TAG_FOREACH)
                                {
                                    if (dsv != null)
                                    {
                                        // Closing a foreach drops its var and varStatus from the
                                        // source, so a later reference to them is treated as
                                        // undefined.
                                        dsv.RemoveVar(nested[nested.Count - 1].Tag.getAttribute("var"));
                                        dsv.RemoveVar(nested[nested.Count - 1].Tag.getAttribute("varStatus"));
                                    }
                                    nested.RemoveAt(nested.Count - 1);
                                }
                                else
                                    errorMessage(pos, GlobalStrings.ValidationHandler_OrphanForEach, ERROR_LEVEL.ERROR);
                                break;
                            case TAG_LINK_END:
                                if (nested.Count > 0 && precType == TAG_LINK)
                                    nested.RemoveAt(nested.Count - 1);
                                else
                                    errorMessage(pos, GlobalStrings.ValidationHandler_OrphanLink, ERROR_LEVEL.ERROR);
                                break;
                            case TAG_DRILLDOWN_END:
                                if (nested.Count > 0 && precType == TAG_DRILLDOWN)
                                    nested.RemoveAt(nested.Count - 1);
                                else
                                    errorMessage(pos, GlobalStrings.ValidationHandler_OrphanLink, ERROR_LEVEL.ERROR);
                                break;
                            case TAG_ELSE:
                                // else needs the innermost open tag to be an if; that if stays
                                // open until its end tag removes it.
                                if (nested.Count == 0 || precType != TAG_IF)
                                    errorMessage(pos, GlobalStrings.ValidationHandler_OrphanElse, ERROR_LEVEL.ERROR);
                                break;
                            case TAG_IF_END:
                                if (nested.Count > 0 && precType == TAG_IF || precType == TAG_ELSE)
                                    nested.RemoveAt(nested.Count - 1);
                                else
                                    errorMessage(pos, GlobalStrings.ValidationHandler_OrphanIf, ERROR_LEVEL.ERROR);
                                break;
                            case TAG_SWITCH_END:
                                if (nested.Count > 0 && precType == TAG_SWITCH)
                                {
                                    if (dsv != null)
                                        dsv.RemoveVar(nested[nested.Count - 1].Tag.getAttribute("var"));
                                    nested.RemoveAt(nested.Count - 1);
                                }
                                else
                                    errorMessage(pos, GlobalStrings.ValidationHandler_NoSwitchToMatchEnd, ERROR_LEVEL.ERROR);
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        #region trace
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("validation processing", e);
                        }
                        #endregion // trace

                        // Reported against the tag being processed, then the walk moves to the
                        // next tag.
                        errorMessage(pos, e.Message, ERROR_LEVEL.ERROR);
                    }
                }

                // go through nested list and make sure doc ends properly
                foreach (TagPosition tp in nested)
                    errorMessage(tp, string.Format(GlobalStrings.ValidationHandler_OrphanTag, tp.Tag.toText(), Array.IndexOf(stack, tp)), ERROR_LEVEL.ERROR);
            }
            finally
            {
                // Handlers that failed to build were closed in the catch above and never entered
                // the dictionary, so each handler is closed once.
                foreach (DataSourceVars dsv in dataSourceVars.Values)
                    dsv.handler.Close();
                #region trace
                if (log.IsDebugEnabled)
                {
                    log.Debug("template validation complete");
                }
                #endregion // trace
            }
        }

        /// <summary>
        /// Checks the variables and select of a tag and evaluates it against its datasource.
        /// </summary>
        /// <returns>true if the tag is to be added to the datasource for evaluation.</returns>
        private bool ValidateTagVariables(TagPosition pos, DataSourceVars dsv, Stack<Boolean> ifStack, List<String> tempVars)
        {
            // syntax check any variables
            bool hasVar = pos.Tag.containsAttribute("var") && !string.IsNullOrEmpty(pos.Tag.getAttribute("var"));
            // check if we created this var
            string varName = hasVar ? pos.Tag.getAttribute("var") : "";
            // hasVar needs a var attribute that is present and not empty; a foreach, query or text
            // variable tag without one only gets a warning and is still checked.
            if (!hasVar)
            {
                if (pos.Tag.getXmlType() == TAG_FOREACH || pos.Tag.getXmlType() == TAG_QUERY || pos.Tag.getXmlType() == TAG_TEXTVAR)
                    errorMessage(pos, GlobalStrings.ValidationHandler_NoVar, ERROR_LEVEL.WARNING);
            }

            // syntax check any datasource query (name, var or statement), ensure no impossible queries like select ${x.fit} from ${x}
            String sel = pos.Tag.getNode();
            // A query or text variable tag with no select undefines its variable, but only when
            // every enclosing if is true; in a false branch the variable stays defined. The tag is
            // still queued.
            if (String.IsNullOrEmpty(sel) && (pos.Tag.getXmlType() == TAG_TEXTVAR || pos.Tag.getXmlType() == TAG_QUERY))
            {
                // variable def creates a variable, so have to remove it
                if (ifStack.Count == 0 || StackIsTrue(ifStack))
                {
                    if (pos.Tag.getXmlType() == TAG_TEXTVAR)
                        tempVars.Remove(varName);
                    else
                        dsv.goodVars.Remove(varName);
                }
                return true;
            }

            // For a switch: no var and no select means nothing to check; a select without a var
            // warns and goes on; a var without a select warns and stops here.
            if (pos.Tag.getXmlType() == TAG_SWITCH)
            {
                // a switch with neither var nor select has nothing to check
                if (!hasVar && string.IsNullOrEmpty(sel))
                    return true;
                if (!hasVar && !string.IsNullOrEmpty(sel))
                    errorMessage(pos, GlobalStrings.ValidationHandler_SelectNoVar, ERROR_LEVEL.WARNING);
                if (string.IsNullOrEmpty(sel))
                {
                    errorMessage(pos, GlobalStrings.ValidationHandler_VarNoSelect, ERROR_LEVEL.WARNING);
                    return true;
                }
            }

            // locate any vars in select, and verify they exist
            bool selSkip = false;
            // Scans the select for ${name...} references; the name ends at the first '}', '.' or
            // '[' after "${", e.g. "${orders.lines[0]}" yields "orders", and scanning resumes at
            // that '.'. A "${" followed by none of these ends the scan.
            if (sel != null)
            {
                int idx = 0;
                while (idx < sel.Length)
                {
                    idx = sel.IndexOf("${", idx);
                    if (idx == -1)
                        break;
                    int end = MinNotNegative(MinNotNegative(sel.IndexOf('}', idx), sel.IndexOf('.', idx)), sel.IndexOf('[', idx));
                    if (end == -1)
                        break;
                    String var = sel.Substring(idx + 2, end - idx - 2);
                    idx = end;

                    // ignore vars that are template variables
                    if (docVars.Any(varOn => varOn.Name == var))
                    {
                        continue;
                    }

                    if (dsv.goodVars.Contains(var) || tempVars.Contains(var))
                        continue;
                    // note empty vars- will continue only to verify other vars are valid then we just skip any evaluations
                    if (dsv.emptyVars.Contains(var))
                        selSkip = true;
                    else
                    {
                        // A reference to the tag's own var is not reported here; RunValidator
                        // reports that case for foreach, query and switch tags.
                        if (!hasVar || var != varName)
                            errorMessage(pos, string.Format(GlobalStrings.ValidationHandler_VarDoesNotExist, pos.Tag.toText(), Array.IndexOf(stack, pos), var), ERROR_LEVEL.ERROR);
                        // if the select doesn't work, don't try to use it below
                        selSkip = true;
                    }
                }
            }
            // With any empty or undefined reference the tag is not evaluated; an if still pushes
            // true so its else and end keep ifStack balanced.
            if (selSkip)
            {
                if (pos.Tag.getXmlType() == TAG_IF)
                    ifStack.Push(true);
                return true;
            }

            bool proceedChecks = true;
            // try to evaluate the tag (which will only work right if it does not use a variable we created, which wasn't created yet.
            try
            {
                // Evaluation is skipped only when the tag defines a var, some enclosing if is
                // false, and that name is already known as a document, good, temporary or empty
                // variable; a redefinition inside a dead branch is thus not run, while a first
                // definition there still is.
                proceedChecks = !(hasVar && !StackIsTrue(ifStack)) ||
                                (docVars.All(varOn => varOn.Name != varName) &&
                                !dsv.goodVars.Contains(varName) &&
                                !tempVars.Contains(varName) &&
                                !dsv.emptyVars.Contains(varName));
                object obj;
                if (proceedChecks)
                {
                    EvaluateResultsData results = dsv.handler.Evaluate(pos.Tag);
                    obj = results.Result;
                }
                else
                    obj = null;

                #region postProcess
                // (we do it here cuz the execution of the tag isn't really valid)

                // handle vars we will create to evaluate ifs with
                switch (pos.Tag.getXmlType())
                {
                    case TAG_IF:
                        // A non-Boolean result, including null when evaluation was skipped, counts
                        // as true.
                        if (obj is Boolean)
                            ifStack.Push((Boolean) obj);
                        else
                        {
                            Trap.trap();
                            ifStack.Push(true);
                        }
                        break;
                    case TAG_SET:
                    case TAG_TEXTVAR:
                        // Set and text variables are recorded whether or not the evaluation was
                        // run, so later selects can use them.
                        if (hasVar)
                            tempVars.Add(pos.Tag.getAttribute("var"));
                        break;
                    case TAG_FOREACH:
                    case TAG_QUERY:
                    case TAG_SWITCH:
                        // see if the select statement returned a value- if not add to a list and warn.
                        bool have = true;
                        // Only a DataTable with no rows or an empty XPathNavigator array counts as
                        // empty; any other result, including null from a skipped evaluation, marks
                        // the var as good.
                        if (obj is DataTable)
                        {
                            if (((DataTable) obj).Rows.Count == 0)
                                have = false;
                        }
                        else if (obj is XPathNavigator[])
                        {
                            XPathNavigator[] nav = (XPathNavigator[])obj;
                            if (nav.Length == 0)
                                have = false;
                        }
                        if (!have)
                        {
                            // Listing the var in emptyVars lets later selects that use it be
                            // skipped quietly instead of reported as undefined.
                            if (hasVar)
                                dsv.emptyVars.Add(pos.Tag.getAttribute("var"));
                            errorMessage(pos, GlobalStrings.ValidationHandler_SelectReturnsZeroRows, ERROR_LEVEL.WARNING);
                        }
                        else
                        {
                            if (hasVar)
                                dsv.goodVars.Add(pos.Tag.getAttribute("var"));
                            if (pos.Tag.containsAttribute("varStatus"))
                                dsv.goodVars.Add(pos.Tag.getAttribute("varStatus"));
                        }
                        break;
                }

                #endregion // postprocess
            }
            catch (Exception e2)
            {
                // convert exception errors to user friendly messages
                StringBuilder errorMsgBuilder = new StringBuilder();
                Exception except = e2;
                // Joins the message of each exception in the chain with "; ", following the target
                // of an InvocationTargetException and InnerException otherwise; outer "A" over
                // inner "B" gives "A; B; ".
                while (except != null)
                {
                    errorMsgBuilder.Append(((!string.IsNullOrEmpty(except.Message)) ? except.Message : except.ToString()) + "; ");

                    {
                        java.lang.reflect.InvocationTargetException ex = except as java.lang.reflect.InvocationTargetException;
                        if (ex != null)
                        {
                            if (ex.getTargetException() != null)
                                except = ex.getTargetException();
                            else
                                except = except.InnerException;
                        }
                        else
                        {
                            except = except.InnerException;
                        }
                    }
                }
                // Drops the last "; ", e.g. "A; B; " becomes "A; B"; the loop runs at least once
                // because except starts as e2, so there is always one to drop.
                errorMsgBuilder.Remove(errorMsgBuilder.Length - 2, 2);

                #region trace
                if (log.IsDebugEnabled)
                {
                    log.Debug(string.Format("evaluate tag ({0}) throws {1}", pos.Tag.safeToText(), errorMsgBuilder.ToString()), e2);
                }
                #endregion // trace

                // Keeps ifStack balanced for the else and end of an if whose test threw.
                if (pos.Tag.getXmlType() == TAG_IF)
                    ifStack.Push(true);

                // A DataSourceException with the connection subtype is reported only as a warning;
                // every other exception is an error.
                ERROR_LEVEL elevel = (e2 is DataSourceException && ((DataSourceException)e2).getSubType() == SUBTYPE_CONNECTION ? ERROR_LEVEL.WARNING : ERROR_LEVEL.ERROR);
                if (errorMessage != null)
                    errorMessage(pos, errorMsgBuilder.ToString(), elevel);
            }
            // proceedChecks keeps the value set before the throw, so a tag whose evaluation failed
            // can still be queued by RunValidator.
            return proceedChecks;
        }

        /// <summary>
        /// Combines two IndexOf results where -1 means not found: (7, -1) gives 7, (7, 4) gives 4,
        /// and (-1, -1) gives -1.
        /// </summary>
        private int MinNotNegative(int end1, int end2)
        {
            if (end1 == -1)
                return end2;
            if (end2 == -1)
                return end1;
            return Math.Min(end1, end2);
        }

        /// <summary>
        /// True when every enclosing if result is true; an empty stack, meaning no enclosing if,
        /// also gives true.
        /// </summary>
        private static bool StackIsTrue(IEnumerable<Boolean> ifStack)
        {
            return ifStack.All(pos => pos);
        }

        /// <summary>
        /// Variable state for one data source during one run: goodVars holds names a select may
        /// use, emptyVars names whose select returned nothing.
        /// </summary>
        private class DataSourceVars
        {
            internal readonly DataSourceProfile profile;
            internal readonly DataSourceHandlerBase handler;
            internal readonly List<string> goodVars = new List<string>();
            public readonly List<string> emptyVars = new List<string>();

            public DataSourceVars(DataSourceProfile profile, DataSourceHandlerBase handler)
            {
                this.profile = profile;
                this.handler = handler;
                // The profile's dataset names can be used in selects from the first tag on.
                foreach (ObterenInterfaces.net.obteren.datasource.DatasetBase ds in profile.DataSourceInfo.Datasets)
                    goodVars.Add(ds.Name);
            }

            /// <summary>
            /// Removes the name from both lists; a missing or empty attribute value is ignored.
            /// </summary>
            public void RemoveVar(String var)
            {
                if (string.IsNullOrEmpty(var))
                    return;
                emptyVars.Remove(var);
                goodVars.Remove(var);
            }
        }

        /// <summary>
        /// Searches from the innermost open tag outwards, matching the exact runtime type only;
        /// returns that tag's data source, "" when it names none, or null when no such tag is open.
        /// </summary>
        private static String GetParentDatasourceName(List<TagPosition> nestStack, Type typ)
        {
            for (int i = nestStack.Count - 1; i >= 0; i--)
            if (nestStack[i].Tag.GetType() == typ)
                return nestStack[i].Tag.getDatasource() ?? "";

            return null;
        }
    }
}
