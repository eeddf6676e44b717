/*
 * Stands for boolean in the condition builder, with one argument labelled Sequence. ParseFullOp
 * splits at closing parentheses instead of commas, and GetCond joins whatever Args holds up to its
 * first null slot into a Boolean call.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
internal class FnBoolean : XPathFuncBase
    {
        public int offset;
        public string Func = "Boolean";
        public string[] Args = new string[4];
        public String[] ArgsList = new String[] {"Sequence" , "", "", ""};
        /// <summary>
        /// Length 7 counts the characters of boolean; opPos 20 gives offset 13.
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
            tempFullOp = tempFullOp.Trim() + ",";
            int currentIndex = 0, tempIndex;
            string currentBuild;
            while (tempFullOp.IndexOf(",") != -1) {
                tempIndex = tempFullOp.IndexOf(",");
                // On the first pass only, the split index is set one past the first closing
                // parenthesis, so the first argument is the whole parenthesized sequence.
                if (currentIndex == 0) {
                    tempIndex = tempFullOp.IndexOf(")") + 1;
                }

                // Each argument is the trimmed text before the split index (on later passes the
                // next comma), and the loop continues while a comma remains.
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
