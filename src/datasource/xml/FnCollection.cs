/*
 * Describes collection for the condition builder, labelling its one argument String. ParseFullOp
 * cuts the user's argument text into trimmed pieces at each comma and stores them in Args, and
 * GetCond rebuilds a Collection call from those pieces.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
internal class FnCollection : XPathFuncBase
    {
        public int offset;
        public string Func = "Collection";
        public string[] Args = new string[4];
        public String[] ArgsList = new String[] {"String" , "", "", ""};
        public int Length = 10;
        public int GetOffset() {
            return offset;
        }

        /// <summary>
        /// Length 10 matches collection, so opPos 15 gives offset 5.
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
            // Appending a comma means the last piece is cut the same way as the others; "'docs'"
            // gives Args[0] = 'docs', and GetCond gives Collection('docs').
            tempFullOp = tempFullOp.Trim() + ",";
            int currentIndex = 0, tempIndex;
            string currentBuild;
            while (tempFullOp.IndexOf(",") != -1) {
                tempIndex = tempFullOp.IndexOf(",");
                currentBuild = tempFullOp.Substring(0, tempIndex);
                // Trimming here drops the spaces that followed the previous comma.
                currentBuild = currentBuild.Trim();
                if (currentIndex < Args.Length)
                    Args[currentIndex] = currentBuild;
                tempFullOp = tempFullOp.Substring(tempIndex + 1);
                currentIndex++;
            }
        }
	}
}
