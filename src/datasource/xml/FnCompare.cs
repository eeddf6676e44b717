/*
 * Represents compare for the condition builder: two comparands and an optional collation, labelled
 * in that order in ArgsList. ParseFullOp splits the user's argument text at commas into Args, and
 * GetCond rebuilds a Compare call from Args up to the first null slot.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
internal class FnCompare : XPathFuncBase
    {
        public int offset;
        public string Func = "Compare";
        public string[] Args = new string[4];
        public String[] ArgsList = new String[] {"Comparand" , "Comparand" , "Collation", ""};
        /// <summary>
        /// 7 is the length of compare; opPos 9 gives offset 2.
        /// </summary>
        public int Length = 7;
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
            // With "$a, $b" the loop stores $a and $b and leaves Args[2] null, so GetCond gives
            // Compare($a, $b) and omits the collation.
            tempFullOp = tempFullOp.Trim() + ",";
            int currentIndex = 0, tempIndex;
            string currentBuild;
            while (tempFullOp.IndexOf(",") != -1) {
                tempIndex = tempFullOp.IndexOf(",");
                currentBuild = tempFullOp.Substring(0, tempIndex);
                currentBuild = currentBuild.Trim();
                // Slot i of Args lines up with label i of ArgsList.
                if (currentIndex < Args.Length)
                    Args[currentIndex] = currentBuild;
                tempFullOp = tempFullOp.Substring(tempIndex + 1);
                currentIndex++;
            }
        }
	}
}
