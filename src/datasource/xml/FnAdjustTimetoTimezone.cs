/*
 * Represents adjust-time-to-timezone for the condition builder, with argument labels Time and
 * Timezone. The fields are public and the getters return the same objects, so GetArgs hands out
 * the live Args array that ParseFullOp fills and GetCond reads.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
internal class FnAdjustTimetoTimezone : XPathFuncBase
    {
        public int offset;
        public string Func = "Adjust-Time-to-Timezone";
        public string[] Args = new string[4];
        public String[] ArgsList = new String[] {"Time" , "Timezone", "", ""};
        public int Length = 23;
        public int GetOffset() {
            return offset;
        }

        /// <summary>
        /// Length 23 is the length of adjust-time-to-timezone; opPos 25 yields offset 2.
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

        public string GetCond() {
            int i = 0;
            String tempOutputPackage = "";
            // Stops at the first null slot, so Args holding $t and then null produce
            // Adjust-Time-to-Timezone($t).
            while (i < Args.Length && Args[i] != null) {
                tempOutputPackage = tempOutputPackage + " " + Args[i] + ",";
                i++;
            }
            tempOutputPackage = Func + "(" + tempOutputPackage.Substring(0, tempOutputPackage.Length - 1).Trim() + ")";

            return tempOutputPackage;
        }

        public void ParseFullOp(String fullOp) {
            String tempFullOp = fullOp;
            tempFullOp = tempFullOp.Trim() + ",";
            int currentIndex = 0, tempIndex;
            string currentBuild;
            while (tempFullOp.IndexOf(",") != -1) {
                tempIndex = tempFullOp.IndexOf(",");
                currentBuild = tempFullOp.Substring(0, tempIndex);
                currentBuild = currentBuild.Trim();

                // Pieces are stored in order from slot 0, one for each comma in the trimmed text
                // plus one for the appended comma.
                if (currentIndex < Args.Length)
                    Args[currentIndex] = currentBuild;
                tempFullOp = tempFullOp.Substring(tempIndex + 1);
                currentIndex++;
            }
        }
	}
}
