/*
 * Describes base-uri for the condition builder, whose argument is optional: ArgsList starts with
 * no labels, and ParseFullOp labels the first slot Node as soon as any piece it splits off is
 * non-blank. GetCond then rebuilds a Base-uri call from Args.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
internal class FnBaseuri : XPathFuncBase
    {
        public int offset;
        public string Func = "Base-uri";
        public string[] Args = new string[4];
        public String[] ArgsList = new String[] {"", "", "", ""};
        /// <summary>
        /// 8 is the length of base-uri, so opPos 12 gives offset 4.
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
            // Blank input becomes a single comma, so Args[0] is the empty piece, ArgsList keeps
            // its empty label, and GetCond gives Base-uri().
            tempFullOp = tempFullOp.Trim() + ",";
            int currentIndex = 0, tempIndex;
            string currentBuild;
            while (tempFullOp.IndexOf(",") != -1) {
                tempIndex = tempFullOp.IndexOf(",");
                currentBuild = tempFullOp.Substring(0, tempIndex);
                currentBuild = currentBuild.Trim();
                // The label changes on this instance's ArgsList and nothing in this class resets
                // it, so it stays Node for later parses.
                if (currentBuild != "") ArgsList[0] = "Node";

                if (currentIndex < Args.Length)
                    Args[currentIndex] = currentBuild;
                tempFullOp = tempFullOp.Substring(tempIndex + 1);
                currentIndex++;
            }
        }
	}
}
