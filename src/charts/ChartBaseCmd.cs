/*
 * Keeps a chart command's identifier, display strings and toolbar bitmap in readonly fields that
 * only the protected constructor sets, so subclasses fix them once.
 */
using System.Drawing;

namespace ElraNo.net.obteren.arrow.charts {
    public abstract class ChartBaseCmd {
        readonly string command;
        readonly string title;
        readonly string tooltip;
        readonly Bitmap glyph;

        /// <summary>
        /// Stores each argument as given without checks, so a null passes straight through to its
        /// property.
        /// </summary>
        protected ChartBaseCmd(string command, string title, string tooltip, Bitmap glyph) {
            this.command = command;
            this.title = title;
            this.tooltip = tooltip;
            this.glyph = glyph;
        }

        public string Command {
            get { return command; }
        }

        public string Title {
            get { return title; }
        }

        public string Tooltip {
            get { return tooltip; }
        }

        /// <summary>
        /// Returns the stored Bitmap reference itself, so every caller shares one instance.
        /// </summary>
        public Bitmap Glyph {
            get { return glyph; }
        }
    }
}
