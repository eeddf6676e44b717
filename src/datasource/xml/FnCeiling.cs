/*
 * Handles ceiling for the condition builder, with one argument labelled Value. ParseFullOp breaks
 * the user's argument text into trimmed comma-separated pieces in Args, and GetCond rebuilds a
 * Ceiling call from them.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
internal class FnCeiling : XPathFuncBase
    {
        public int offset;
        public string Func = "Ceiling";
        public string[] Args = new string[4];
        public String[] ArgsList = new String[] {"Value" , "", "", ""};
        public int Length = 7;
        public int GetOffset() {
            return offset;
        }

        /// <summary>
        /// Length 7 is the length of ceiling, so opPos 7 gives offset 0.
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
            while (i < Args.Length && Args[i] != null) {
                tempOutputPackage = tempOutputPackage + " " + Args[i] + ",";
                i++;
            }
            tempOutputPackage = Func + "(" + tempOutputPackage.Substring(0, tempOutputPackage.Length - 1).Trim() + ")";

            return tempOutputPackage;
        }

        public void ParseFullOp(String fullOp) {
            String tempFullOp = fullOp;
            // Input " 2.5 " becomes "2.5,", whose one comma yields Args[0] = 2.5 and leaves the
            // loop with empty text; GetCond then gives Ceiling(2.5).
            tempFullOp = tempFullOp.Trim() + ",";
            int currentIndex = 0, tempIndex;
            string currentBuild;
            while (tempFullOp.IndexOf(",") != -1) {
                tempIndex = tempFullOp.IndexOf(",");
                currentBuild = tempFullOp.Substring(0, tempIndex);
                currentBuild = currentBuild.Trim();
                // Pieces go into Args from slot 0 in the order they appear.
                if (currentIndex < Args.Length)
                    Args[currentIndex] = currentBuild;
                tempFullOp = tempFullOp.Substring(tempIndex + 1);
                currentIndex++;
            }
        }
	}
}
