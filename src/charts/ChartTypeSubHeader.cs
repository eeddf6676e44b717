/*
 * Groups chart-type choices under a title. It copies the given list and points each choice back to
 * this header. The owning ChartTypeCmd is assigned later through SetParent.
 */
using System.Collections.Generic;

namespace ElraNo.net.obteren.arrow.charts
{
    public class ChartTypeSubHeader
    {
        private ChartTypeCmd parent;
        private readonly string title;
        private readonly List<ChartTypeSubCmd> subCmds;

        public ChartTypeSubHeader(string title, IList<ChartTypeSubCmd> subCmds)
        {
            this.title = title;
            // SubCmds returns this live copy. A choice added to it afterwards never gets
            // SetParent, so its Parent stays null.
            this.subCmds = new List<ChartTypeSubCmd>(subCmds);
            foreach (var subCmd in subCmds)
                subCmd.SetParent(this);
        }

        public ChartTypeCmd Parent => parent;

        public string Title => title;

        public List<ChartTypeSubCmd> SubCmds => subCmds;

        internal void SetParent(ChartTypeCmd _parent)
        {
            parent = _parent;
        }
    }
}
