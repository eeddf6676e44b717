/*
 * Describes one chart-type choice: its command, title, tooltip and icon go to ChartBaseCmd, and
 * its prompts and drawing flags are fixed at construction. Its header is not known at
 * construction, so Parent stays null until a ChartTypeSubHeader takes this choice and calls
 * SetParent.
 */
using System;
using System.Drawing;

namespace ElraNo.net.obteren.arrow.charts
{
    public class ChartTypeSubCmd : ChartBaseCmd
    {
        public enum Orient
        {
            horizontal,
            vertical,
            pie
        }

        /// <summary>
        /// This is the only field that can change after construction, and only ChartTypeSubHeader's
        /// constructor sets it.
        /// </summary>
        private ChartTypeSubHeader parent;
        private readonly ChartTypeSubElement[] prompts;
        private readonly bool is3d;
        private readonly bool canShowDropLines;
        private readonly bool canShowUpDown;
        private readonly Orient orientation;

        public ChartTypeSubCmd(String command, String title, String tooltip, Bitmap glyph, ChartTypeSubElement[] prompts, bool is3d, bool canShowDropLines, bool canShowUpDown, Orient orientation)
            : base(command, title, tooltip, glyph)
        {
            // The array is kept as passed, so later changes by the caller show through Prompts.
            this.prompts = prompts;
            this.is3d = is3d;
            this.canShowDropLines = canShowDropLines;
            this.canShowUpDown = canShowUpDown;
            this.orientation = orientation;
        }

        public ChartTypeSubHeader Parent => parent;

        public ChartTypeSubElement[] Prompts => prompts;

        public bool Is3d => is3d;

        public bool CanShowDropLines => canShowDropLines;

        public bool CanShowUpDown => canShowUpDown;

        public Orient Orientation => orientation;

        /// <summary>
        /// A second call replaces the header but leaves this choice in the old header's list.
        /// </summary>
        internal void SetParent(ChartTypeSubHeader par)
        {
            parent = par;
        }

    }
}
