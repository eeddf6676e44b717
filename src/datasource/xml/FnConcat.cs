/*
 * Stands for concat in the condition builder, which takes any number of arguments. Unlike the
 * fixed-size functions, ParseFullOp replaces both Args and ArgsList with arrays sized from the
 * comma count, labels every piece Value and leaves the last label empty. GetCond then joins Args
 * up to the first null slot into a Concat call.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
internal class FnConcat : XPathFuncBase
    {
        public int offset;
        public string Func = "Concat";
        public string[] Args = new string[4];
        public String[] ArgsList = new String[] {"" , "", "", ""};
        public int Length = 6;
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
            while (Args[i] != null) {
                tempOutputPackage = tempOutputPackage + " " + Args[i] + ",";
                i++;
            }
            tempOutputPackage = Func + "(" + tempOutputPackage.Substring(0, tempOutputPackage.Length - 1).Trim() + ")";

            return tempOutputPackage;
        }

        public void ParseFullOp(String fullOp) {
            String tempFullOp = fullOp;
            tempFullOp = tempFullOp.Trim() + ",";
            int i;
            int argumentNumber = 0;
            // Counting commas in the untrimmed text gives the same count as in the trimmed one,
            // since trimming removes only whitespace.
            for (i = 0; i < fullOp.Length; i++) {
                if (fullOp[i] == (','))
                    argumentNumber++;
            }
            // Size commas plus 2 leaves one slot per piece plus a final null, which is where
            // GetCond stops; "a, b, c" has 2 commas, so both arrays get 4 slots and Args ends as
            // a, b, c, null.
            Args = new string[argumentNumber + 2];
            ArgsList = new String[argumentNumber + 2];
            int currentIndex = 0, tempIndex;
            string currentBuild;
            while (tempFullOp.IndexOf(",") != -1) {
                tempIndex = tempFullOp.IndexOf(",");
                currentBuild = tempFullOp.Substring(0, tempIndex);
                currentBuild = currentBuild.Trim();
                Args[currentIndex] = currentBuild;
                tempFullOp = tempFullOp.Substring(tempIndex + 1);
                ArgsList[currentIndex] = "Value";

                currentIndex++;
            }
            // Marks the slot after the last label as empty, matching the null after the last
            // argument.
            ArgsList[currentIndex] = "";
        }
	}
}
