/*
 * Handles the abs call in the condition builder: ArgsList labels its single argument Value,
 * ParseFullOp splits the user's argument text on commas into Args, and GetCond rebuilds the call
 * from Args. GetCond expects ParseFullOp to have run, since it reads Args up to the first null
 * slot.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
internal class FnABS : XPathFuncBase
    {
        public int offset;
        public string Func = "ABS";
        public string[] Args = new string[4];
        public String[] ArgsList = new String[] {"Value" , "", "", ""};
        public int Length = 3;
        public int GetOffset() {
            return offset;
        }

        public void SetOffset(int opPos) {
            // Length equals the three characters of abs, so opPos 10 gives offset 7.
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
            // With Args[0] = -3 the loop builds " -3,"; dropping the last comma and trimming gives
            // ABS(-3), spelled as Func is.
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
                if (currentIndex == Args.Length - 1) {
                    tempIndex = tempFullOp.Length - 1;
                }
                currentBuild = tempFullOp.Substring(0, tempIndex);
                currentBuild = currentBuild.Trim();

                Args[currentIndex] = currentBuild;
                tempFullOp = tempFullOp.Substring(tempIndex + 1);
                currentIndex++;
            }
        }
	}
}
