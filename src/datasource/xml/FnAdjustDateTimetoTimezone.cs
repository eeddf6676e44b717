/*
 * Describes adjust-dateTime-to-timezone for the condition builder, with argument labels DateTime
 * and Timezone. ParseFullOp fills Args from the user's comma-separated argument text, GetCond
 * turns Args back into call text under the Func spelling, and SetOffset stores a position minus
 * Length.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
internal class FnAdjustDateTimetoTimezone : XPathFuncBase
    {
        public int offset;
        public string Func = "Adjust-DateTime-to-Timezone";
        public string[] Args = new string[4];
        public String[] ArgsList = new String[] {"DateTime" , "Timezone", "", ""};
        /// <summary>
        /// 27 is the character count of adjust-datetime-to-timezone, the key that selects this
        /// class.
        /// </summary>
        public int Length = 27;
        public int GetOffset() {
            return offset;
        }

        public void SetOffset(int opPos) {
            offset = opPos - this.Length;
        }

        public string GetFunc() {
            return Func;
        }

        public string[] GetArgs() {
            return Args;
        }

        public string[] GetArgsList() {
            return ArgsList;
        }

        public int GetLength() {
            return Length;
        }

        public string GetCond() {
            int i = 0;
            String tempOutputPackage = "";
            while (i < Args.Length && Args[i] != null) {
                tempOutputPackage = tempOutputPackage + " " + Args[i] + ",";
                i++;
            }
            tempOutputPackage = Func + "(" + tempOutputPackage.Substring(0, tempOutputPackage.Length - 1).Trim() + ")";

            return tempOutputPackage;
        }

        public void ParseFullOp(String fullOp) {
            String tempFullOp = fullOp;
            // For "$d, 'PT2H'" the text becomes "$d, 'PT2H',"; the first comma yields $d, the
            // second yields 'PT2H', and then no comma is left, so the loop stops with Args[2]
            // still null.
            tempFullOp = tempFullOp.Trim() + ",";
            int currentIndex = 0, tempIndex;
            string currentBuild;
            while (currentIndex < Args.Length && tempFullOp.IndexOf(",") != -1) {
                tempIndex = tempFullOp.IndexOf(",");
                currentBuild = tempFullOp.Substring(0, tempIndex);
                currentBuild = currentBuild.Trim();

                Args[currentIndex] = currentBuild;
                tempFullOp = tempFullOp.Substring(tempIndex + 1);
                currentIndex++;
            }
        }
	}
}
