/*
 * Stands for adjust-date-to-timezone in the condition builder, labelling its arguments Date and
 * Timezone. ParseFullOp splits the user's argument text at each comma into trimmed pieces in Args,
 * and GetCond joins the pieces back with a comma and space inside a call named by Func.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
internal class FnAdjustDatetoTimezone : XPathFuncBase
    {
        public int offset;
        public string Func = "Adjust-Date-to-Timezone";
        public string[] Args = new string[4];
        public String[] ArgsList = new String[] {"Date" , "Timezone", "", ""};
        public int Length = 23;
        public int GetOffset() {
            return offset;
        }

        /// <summary>
        /// Length 23 matches adjust-date-to-timezone, so opPos 30 gives offset 7.
        /// </summary>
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

        /// <summary>
        /// Args $d and $tz give " $d, $tz,", which is cut to " $d, $tz" and trimmed into
        /// Adjust-Date-to-Timezone($d, $tz).
        /// </summary>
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
            // Trimming first keeps outer spaces out of the first and last pieces; each piece is
            // trimmed again below.
            tempFullOp = tempFullOp.Trim() + ",";
            int currentIndex = 0, tempIndex;
            string currentBuild;
            while (tempFullOp.IndexOf(",") != -1) {
                tempIndex = tempFullOp.IndexOf(",");
                currentBuild = tempFullOp.Substring(0, tempIndex);
                currentBuild = currentBuild.Trim();

                if (currentIndex < Args.Length)
                    Args[currentIndex] = currentBuild;
                tempFullOp = tempFullOp.Substring(tempIndex + 1);
                currentIndex++;
            }
        }
	}
}
