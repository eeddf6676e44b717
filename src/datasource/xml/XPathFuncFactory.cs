/*
 * Maps an XPath function name typed by a user to an object that knows that function's argument
 * labels and can split and rebuild a call. RetrieveFunc is the entry point: it asks CreateFunc for
 * the object, passes the position to SetOffset, and returns the object, or returns null when no
 * name was given or the name is not in the table. CreateFunc signals an unknown name by throwing
 * ArgumentOutOfRangeException, which RetrieveFunc catches, so callers only ever see a function
 * object or null. Each call creates a new object, so parsed arguments are never shared between
 * calls.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
public class XPathFuncFactory
{
    /// <summary>
    /// OP is the function name as typed and OpPos a position in the expression text; each function
    /// object subtracts its own name length from OpPos, so if OpPos is the index just past the
    /// name, the stored offset is where the name starts.
    /// </summary>
    public static XPathFuncBase RetrieveFunc(String OP, int OpPos)
    {
        try
        {
            // A null name returns null without reaching CreateFunc, whose ToLower call would
            // otherwise throw.
            if(OP != null)
            {
                XPathFuncBase tempFunc = CreateFunc(OP);

                // SetOffset runs only after a function object exists, so an unknown name never
                // gets an offset.
                tempFunc.SetOffset(OpPos);

                return tempFunc;
            }
        }
        catch(ArgumentOutOfRangeException)
        {
            return null;
        }
        // Reached only when OP is null.
        return null;
    }

    /// <summary>
    /// Returns a new object on every call; keys are lower-case hyphenated names, so the input is
    /// lowered first and, for example, Adjust-DateTime-To-Timezone matches the second case.
    /// </summary>
    private static XPathFuncBase CreateFunc(String inFunc, int opcode = -1)
    {
        // Lowering uses the current culture; each key below is compared whole, so surrounding
        // spaces or a trailing parenthesis make the name miss every case.
        switch (inFunc.ToLower())
        {
            // The returned object's Func field keeps its own spelling, so a call rebuilt by
            // GetCond uses that spelling rather than the user's, such as ABS for abs.
            case "abs":
                return new FnABS();
            case "adjust-datetime-to-timezone":
                return new FnAdjustDateTimetoTimezone();
            case "adjust-date-to-timezone":
                return new FnAdjustDatetoTimezone();
            case "adjust-time-to-timezone":
                return new FnAdjustTimetoTimezone();
            case "avg":
                return new FnAvg();
            case "base-uri":
                return new FnBaseuri();
            case "boolean":
                return new FnBoolean();
            case "ceiling":
                return new FnCeiling();
            case "codepoints-to-string":
                return new FnCodepointstoString();
            case "collection":
                return new FnCollection();
            case "compare":
                return new FnCompare();
            case "concat":
                return new FnConcat();
            case "contains":
                return new FnContains();
            case "context-item":
                return new FnContextItem();
            case "count":
                return new FnCount();
            case "current-date":
                return new FnCurrentDate();
            // Keys are all lower-case, so names written with capitals in their usual form, such as
            // current-dateTime, still match here after lowering.
            case "current-datetime":
                return new FnCurrentDateTime();
            case "current-time":
                return new FnCurrentTime();
            case "data":
                return new FnData();
            case "day-from-date":
                return new FnDayFromDate();
            case "day-from-datetime":
                return new FnDayFromDateTime();
            case "days-from-daytimeduration":
                return new FnDaysfromDaytimeduration();
            case "deep-equal":
                return new FnDeepEqual();
            case "default-collation":
                return new FnDefaultCollation();
            // distinct-nodes and distinct-values are separate keys with separate classes; the name
            // must be typed in full, as no prefix matching is done.
            case "distinct-nodes":
                return new FnDistinctNodes();
            case "distinct-values":
                return new FnDistinctValues();
            case "doc":
                return new FnDoc();
            case "document-uri":
                return new FnDocumentUri();
            case "empty":
                return new FnEmpty();
            case "ends-with":
                return new FnEndsWith();
            case "error":
                return new FnError();
            case "escape-uri":
                return new FnEscapeUri();
            case "exactly-one":
                return new FnExactlyone();
            case "exists":
                return new FnExists();
            case "expanded-qname":
                return new FnExpandedQname();
            case "false":
                return new FnFalse();
            case "floor":
                return new FnFloor();
            case "hours-from-datetime":
                return new FnHoursfromdateTime();
            case "hours-from-daytimeduration":
                return new FnHoursfromdayTimeDuration();
            case "hours-from-time":
                return new FnHoursfromtime();
            case "id":
                return new FnId();
            case "idref":
                return new FnIDref();
            case "implicit-timezone":
                return new FnImplicittimezone();
            // This key has no hyphen, so only the text indexof, in any case, reaches FnIndexof.
            case "indexof":
                return new FnIndexof();
            case "input":
                return new FnInput();
            case "in-scope-prefixes":
                return new FnInScopePrefixes();
            case "insert-before":
                return new FnInsertBefore();
            case "item-at":
                return new FnItemat();
            case "lang":
                return new FnLang();
            case "last":
                return new FnLast();
            case "local-name":
                return new FnLocalname();
            case "local-name-from-qname":
                return new FnLocalnamefromQname();
            case "lower-case":
                return new FnLowercase();
            case "matches":
                return new FnMatches();
            case "max":
                return new FnMax();
            case "min":
                return new FnMin();
            case "minutes-from-datetime":
                return new FnMinutesfromDateTime();
            case "minutes-from-daytimeduration":
                return new FnMinutesfromDayTimeDuration();
            case "minutes-from-time":
                return new FnMinutesfromtime();
            case "month-from-date":
                return new FnMonthfromdate();
            case "month-from-datetime":
                return new FnMonthfromdateTime();
            case "months-from-yearmonthduration":
                return new FnMonthsfromyearmonthDuration();
            case "name":
                return new FnName();
            case "namespace-uri":
                return new FnNameSpaceUri();
            case "namespace-uri-for-prefix":
                return new FnNamespaceuriforprefix();
            case "namespace-uri-from-qname":
                return new FnNamespaceurifromQname();
            case "node-kind":
                return new FnNodeKind();
            case "node-name":
                return new FnNodeName();
            case "normalize-space":
                return new FnNormalizeSpace();
            case "normalize-unicode":
                return new FnNormalizeunicode();
            case "not":
                return new FnNot();
            case "number":
                return new FnNumber();
            case "one-or-more":
                return new FnOneormore();
            case "position":
                return new FnPosition();
            case "qname":
                return new FnQname();
            case "remove":
                return new FnRemove();
            case "replace":
                return new FnReplace();
            case "resolve-qname":
                return new FnResolveQname();
            case "resolve-uri":
                return new FnResolveUri();
            case "reverse":
                return new FnReverse();
            case "root":
                return new FnRoot();
            case "round":
                return new FnRound();
            case "round-half-to-even":
                return new FnRoundhalftoeven();
            case "seconds-from-datetime":
                return new FnSecondsfromDateTime();
            case "seconds-from-daytimeduration":
                return new FnSecondsfromDayTimeDuration();
            case "seconds-from-time":
                return new FnSecondsFromTime();
            case "sequence-node-identical":
                return new FnSequencenodeidentical();
            case "starts-with":
                return new FnStartswith();
            case "string":
                return new FnString();
            case "string-join":
                return new FnStringjoin();
            case "string-length":
                return new FnStringlength();
            case "string-pad":
                return new FnStringpad();
            case "string-to-codepoints":
                return new FnStringtocodepoints();
            case "substring":
                return new FnSubstring();
            case "substring-after":
                return new FnSubstringafter();
            case "substring-before":
                return new FnSubstringbefore();
            case "subsequence":
                return new FnSubsequence();
            // The two subtraction keys differ only in their last word, and each must match in full
            // to choose its class.
            case "subtract-datetimes-yielding-daytimeduration":
                return new FnSubtractdateTimesyieldingdayTimeDuration();
            case "subtract-datetimes-yielding-yearmonthduration":
                return new FnSubtractdateTimesyieldingyearMonthDuration();
            case "sum":
                return new FnSum();
            case "timezone-from-date":
                return new FnTimezonefromdate();
            case "timezone-from-datetime":
                return new FnTimezonefromdateTime();
            case "timezone-from-time":
                return new FnTimezonefromtime();
            case "tokenize":
                return new FnTokenize();
            case "trace":
                return new FnTrace();
            case "translate":
                return new FnTranslate();
            case "true":
                return new FnTrue();
            case "unordered":
                return new FnUnordered();
            case "upper-case":
                return new FnUpperCase();
            case "year-from-date":
                return new FnYearfromdate();
            case "year-from-datetime":
                return new FnYearfromdatetime();
            case "years-from-yearmonthduration":
                return new FnYearsFromyearMonthDuration();
            case "zero-or-one":
                return new FnZeroorone();
            // Any name not listed above ends here, and RetrieveFunc turns the exception into a
            // null result.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
}
