/*
 * Handles contains for the condition builder, with arguments labelled Node and Value. ParseFullOp
 * splits the user's argument text at each comma into trimmed pieces in Args, and GetCond rebuilds
 * a Contains call from Args up to the first null slot.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
internal class FnContains : XPathFuncBase
    {
        public int offset;
        public string Func = "Contains";
        public string[] Args = new string[4];
        public String[] ArgsList = new String[] {"Node" , "Value" , "", ""};
        /// <summary>
        /// Length 8 is the length of contains, so opPos 18 gives offset 10.
        /// </summary>
        public int Length = 8;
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
            // For "name, 'x'" the pieces are name and 'x', and GetCond then gives Contains(name,
            // 'x').
            tempFullOp = tempFullOp.Trim() + ",";
            int currentIndex = 0, tempIndex;
            string currentBuild;
            while (tempFullOp.IndexOf(",") != -1) {
                tempIndex = tempFullOp.IndexOf(",");
                currentBuild = tempFullOp.Substring(0, tempIndex);
                currentBuild = currentBuild.Trim();
                if (currentIndex < Args.Length)
                    Args[currentIndex] = currentBuild;
                // Each pass drops the piece and its comma, so the loop ends once the appended
                // final comma is consumed.
                tempFullOp = tempFullOp.Substring(tempIndex + 1);
                currentIndex++;
            }
        }
	}
}
