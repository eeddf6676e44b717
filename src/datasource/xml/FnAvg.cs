/*
 * Handles avg for the condition builder, with one argument labelled Sequence. Its ParseFullOp ends
 * pieces at closing parentheses rather than commas, while GetCond rebuilds an Avg call from Args
 * up to the first null slot.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
internal class FnAvg : XPathFuncBase
    {
        public int offset;
        public string Func = "Avg";
        public string[] Args = new string[4];
        public String[] ArgsList = new String[] {"Sequence" , "", "", ""};
        /// <summary>
        /// 3 is the length of avg, so SetOffset turns opPos 8 into offset 5.
        /// </summary>
        public int Length = 3;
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
