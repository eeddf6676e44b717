/*
 * Supplies the chart choices for a provider that wraps a ChartProvider engine: which chart types
 * and sub-types are offered, their layouts, their style thumbnails and the visual options each
 * type supports. ChartCommands strips the types this provider does not offer from a copy of the
 * shared ChartTypeCmd.AllGraphs list. GetChartStyles asks the engine for thumbnails, turns each
 * into a Bitmap and caches the set for the last request. GetSupportedChartProps derives a
 * SupportedChartProperties from keywords in the command and sub-command names. That class is an
 * immutable set of flag enums in which NONE is a selectable choice and NOT_SUPPORTED, zero, means
 * no choice exists.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using net.obteren.chart;

namespace ElraNo.net.obteren.arrow.charts
{
    /// <summary>
    /// Extends the Java default chart creating code to use .NET native stuff (a bit better).
    /// </summary>
    public class MSDotNetProvider : IChartProvider
    {
        /// <summary>
        /// The wrapped engine, set once in the constructor and used to build style thumbnails.
        /// </summary>
        private readonly ChartProvider engine;

        /// <summary>
        /// Standard constructor. Create via the ChartProviderManager. 
        /// </summary>
        /// <param name="engine">Java engine</param>
        public MSDotNetProvider(ChartProvider engine)
        {
            this.engine = engine;
        }

        public ChartProvider ChartEngine
        {
            get { return engine; }
        }

        /// <summary>
        /// Rebuilt on every read, so callers get a fresh array whose sub-header lists are not
        /// shared with ChartTypeCmd.AllGraphs.
        /// </summary>
        public ChartTypeCmd[] ChartCommands
        {
            get
            {
                // a copy: AllGraphs hands out the list it keeps, and its sub-commands keep their own headers
                var list = ChartTypeCmd.AllGraphs.Select(g => new ChartTypeCmd(g.Command, g.Title, g.Tooltip, g.Glyph, g.Toolbar, g.GreyToolbar, g.SubHeaders.Select(h =>
                    { var copy = new ChartTypeSubHeader(h.Title, new ChartTypeSubCmd[0]); copy.SubCmds.AddRange(h.SubCmds); return copy; }).ToList())).ToList();
                // Sub-types are removed by their "command:sub-command" key. RemoveCommand, further
                // down, drops whole types: stock, surface and radar.
                ChartTypeCmd.RemoveSubCommand(list, "column:standard");
                ChartTypeCmd.RemoveSubCommand(list, "column:3d-clustered");
                ChartTypeCmd.RemoveSubCommand(list, "column:3d-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "column:3d-100-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "column:3d");
                ChartTypeCmd.RemoveSubCommand(list, "column:cylinder-clustered");
                ChartTypeCmd.RemoveSubCommand(list, "column:cylinder-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "column:cylinder-100-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "column:3d-cylinder");
                ChartTypeCmd.RemoveSubCommand(list, "column:cone-clustered");
                ChartTypeCmd.RemoveSubCommand(list, "column:cone-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "column:cone-100-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "column:3d-cone");
                ChartTypeCmd.RemoveSubCommand(list, "column:pyramid-clustered");
                ChartTypeCmd.RemoveSubCommand(list, "column:pyramid-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "column:pyramid-100-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "column:3d-pyramid");
                ChartTypeCmd.RemoveSubCommand(list, "line:stacked");
                ChartTypeCmd.RemoveSubCommand(list, "line:100-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "line:line-markers");
                ChartTypeCmd.RemoveSubCommand(list, "line:stacked-markers");
                ChartTypeCmd.RemoveSubCommand(list, "line:100-stacked-markers");
                ChartTypeCmd.RemoveSubCommand(list, "line:3d-standard");
                ChartTypeCmd.RemoveSubCommand(list, "pie:pie-pie");
                ChartTypeCmd.RemoveSubCommand(list, "pie:bar");
                ChartTypeCmd.RemoveSubCommand(list, "pie:3d-standard");
                ChartTypeCmd.RemoveSubCommand(list, "pie:3d-exploded");
                ChartTypeCmd.RemoveSubCommand(list, "bar:3d-clustered");
                ChartTypeCmd.RemoveSubCommand(list, "bar:3d-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "bar:3d-100-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "bar:cylinder-clustered");
                ChartTypeCmd.RemoveSubCommand(list, "bar:cylinder-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "bar:cylinder-100-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "bar:cone-clustered");
                ChartTypeCmd.RemoveSubCommand(list, "bar:cone-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "bar:cone-100-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "bar:pyramid-clustered");
                ChartTypeCmd.RemoveSubCommand(list, "bar:pyramid-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "bar:pyramid-100-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "area:3d-standard");
                ChartTypeCmd.RemoveSubCommand(list, "area:3d-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "area:3d-100-stacked");
                ChartTypeCmd.RemoveSubCommand(list, "xy:smooth");
                ChartTypeCmd.RemoveSubCommand(list, "xy:markers-straight");
                ChartTypeCmd.RemoveSubCommand(list, "xy:straight");
                ChartTypeCmd.RemoveCommand(list, "stock");
                ChartTypeCmd.RemoveCommand(list, "surface");
                ChartTypeCmd.RemoveSubCommand(list, "bubble:3d-standard");
                ChartTypeCmd.RemoveCommand(list, "radar");
                return list.ToArray();
            }
        }
        
        /// <summary>
        /// Returns ChartOperation.GetLayouts for command as an array. None of the cases change the
        /// list, and subCommand plays no part in the result.
        /// </summary>
        public ChartOperation[] GetChartLayouts(string command, string subCommand)
        {
            var list = ChartOperation.GetLayouts(command);

            switch (command)
            {
                case "column":
                    break;

                case "line":
                    break;

                case "bar":
                    break;

                case "area":
                    break;

                case "stock":
                    break;

                case "radar":
                    break;
            }

            return list.ToArray();
        }
        
        /// <summary>
        /// Single-entry cache of the last styles built, keyed by the command and sub-command they
        /// were requested for.
        /// </summary>
        private ChartOperation[] chartStyles;
        private string chartStylesCommand;
        private string chartStylesSubcommand;

        public ChartOperation[] GetChartStyles(string command, string subCommand)
        {
            try
            {
                // A repeat call with the same pair returns the same array instance, so callers
                // share it. The key is stored before building, but only a non-null chartStyles
                // counts as a hit.
                if (chartStyles != null && chartStylesCommand == command && chartStylesSubcommand == subCommand)
                    return chartStyles;
                chartStylesCommand = command;
                chartStylesSubcommand = subCommand;
                // The engine builds thumbnails from the command alone; subCommand only affects the
                // cache key.
                StyleThumbnail.StyleThumbnailSet sss = engine.buildThumbnails(command);
                chartStyles = new ChartOperation[sss.getThumbnails().size()];
                for (int i = 0; i < chartStyles.Length; i++)
                {
                    var thumb = (StyleThumbnail) sss.getThumbnails().get(i);
                    // Each thumbnail arrives as image bytes, which are decoded into a Bitmap and
                    // paired with the thumbnail's style and tooltip.
                    var bitmap = new Bitmap(new MemoryStream(thumb.getThumbnail()));
                    chartStyles[i] = new ChartOperation(thumb.getStyle(), bitmap, thumb.getTooltip());
                }
                return chartStyles;
            }
            catch (Exception)
            {
                // Clearing the cache on any failure makes the next call retry the engine. The
                // caller gets an empty array rather than an exception.
                chartStyles = null;
                return new ChartOperation[0];
            }
        }
        
        private ChartOperation[] gaugeStyles;
        private string gaugeStylesCommand;
        
        /// <summary>
        /// Answers by substring tests on the lower-cased names. "pie" or "doughnut" in command
        /// marks a pie; "line", "area", "scatter" or "bubble" marks a signed scale; "3d" in
        /// subCommand marks a 3-D chart.
        /// </summary>
        public SupportedChartProperties GetSupportedChartProps(string command, string subCommand)
        {
            command = command.ToLower();
            bool isPie = (command.Contains("pie") || command.Contains("doughnut"));
            bool isSignedScale = (command.Contains("line") || command.Contains("area") || command.Contains("scatter") || command.Contains("bubble"));
            
            subCommand = subCommand.ToLower();
            bool is3D = subCommand.Contains("3d");

            // Every chart may have no title or one above it.
            SupportedChartProperties.TITLE title = SupportedChartProperties.TITLE.NONE |
                                                   SupportedChartProperties.TITLE.ABOVE;
            // Pies have no axes, so their axis titles, axes and gridlines are all NOT_SUPPORTED.
            // Other charts get a horizontal title below the axis and a normal vertical one.
            bool userAxisTitles = !isPie;
            SupportedChartProperties.HORZ_AXIS_TITLE horzAxisTitle = isPie
                                                                         ? SupportedChartProperties.HORZ_AXIS_TITLE.NOT_SUPPORTED
                                                                         : SupportedChartProperties.HORZ_AXIS_TITLE.NONE |
                                                                           SupportedChartProperties.HORZ_AXIS_TITLE.BELOW;
            SupportedChartProperties.VERT_AXIS_TITLE vertAxisTitle = isPie
                                                                         ? SupportedChartProperties.VERT_AXIS_TITLE.NOT_SUPPORTED
                                                                         : SupportedChartProperties.VERT_AXIS_TITLE
                                                                               .NONE |
                                                                           SupportedChartProperties.VERT_AXIS_TITLE
                                                                               .NORMAL;
            // Legends can be off or on any of the four sides; the overlay positions are never
            // offered.
            SupportedChartProperties.LEGEND legend = SupportedChartProperties.LEGEND.NONE |
                                                     SupportedChartProperties.LEGEND.LEFT |
                                                     SupportedChartProperties.LEGEND.TOP |
                                                     SupportedChartProperties.LEGEND.RIGHT |
                                                     SupportedChartProperties.LEGEND.BOTTOM;
            // Data labels: pies get center, outside end and best fit. Signed-scale charts get
            // every position. The rest, such as columns and bars, get center, inside end, inside
            // base and outside end. Each set includes NONE as an option.
            SupportedChartProperties.DATA_LABELS dataLabels = (isPie
                                                                   ? SupportedChartProperties.DATA_LABELS.NONE |
                                                                     SupportedChartProperties.DATA_LABELS.CENTER |
                                                                     SupportedChartProperties.DATA_LABELS.OUTSIDE_END |
                                                                       SupportedChartProperties.DATA_LABELS.BEST_FIT
                                                                   : isSignedScale
                                                                         ? SupportedChartProperties.DATA_LABELS.ALL
                                                                         : SupportedChartProperties.DATA_LABELS.NONE |
                                                                           SupportedChartProperties.DATA_LABELS.CENTER |
                                                                           SupportedChartProperties.DATA_LABELS.INSIDE_END |
                                                                             SupportedChartProperties.DATA_LABELS.INSIDE_BASE |
                                                                               SupportedChartProperties.DATA_LABELS.OUTSIDE_END);
            SupportedChartProperties.HORZ_AXIS horzAxis = isPie
                                                              ? SupportedChartProperties.HORZ_AXIS.NOT_SUPPORTED
                                                              : (SupportedChartProperties.HORZ_AXIS.NONE |
                                                                 SupportedChartProperties.HORZ_AXIS.LEFT_TO_RIGHT |
                                                                 SupportedChartProperties.HORZ_AXIS.RIGHT_TO_LEFT |
                                                                   SupportedChartProperties.HORZ_AXIS.NO_LABELS);
            // Non-pie value axes may show plain values, thousands, millions, billions or a log
            // scale.
            SupportedChartProperties.VERT_AXIS vertAxis = isPie
                                                              ? SupportedChartProperties.VERT_AXIS.NOT_SUPPORTED
                                                              : (SupportedChartProperties.VERT_AXIS.NONE |
                                                                 SupportedChartProperties.VERT_AXIS.STANDARD |
                                                                 SupportedChartProperties.VERT_AXIS.THOUSANDS |
                                                                 SupportedChartProperties.VERT_AXIS.MILLIONS |
                                                                 SupportedChartProperties.VERT_AXIS.BILLIONS |
                                                                   SupportedChartProperties.VERT_AXIS.LOG);
            // Gridlines offer none, major or both, never minor alone.
            SupportedChartProperties.GRID_LINES horzGridlines = isPie
                                                                    ? SupportedChartProperties.GRID_LINES.NOT_SUPPORTED
                                                                    : (SupportedChartProperties.GRID_LINES.NONE |
                                                                       SupportedChartProperties.GRID_LINES.MAJOR |
                                                                           SupportedChartProperties.GRID_LINES.BOTH);
            SupportedChartProperties.GRID_LINES vertGridlines = isPie
                                                                    ? SupportedChartProperties.GRID_LINES.NOT_SUPPORTED
                                                                    : (SupportedChartProperties.GRID_LINES.NONE |
                                                                       SupportedChartProperties.GRID_LINES.MAJOR |
                                                                           SupportedChartProperties.GRID_LINES.BOTH);
            // 3-D charts offer a wall instead of a plot area, and no chart offers a floor.
            // Example: ("Pie", "3d-exploded") sets isPie and is3D, so every axis option is
            // NOT_SUPPORTED, labels are NONE, CENTER, OUTSIDE_END and BEST_FIT, plotArea is false
            // and chartWall is true.
            bool plotArea = !is3D;
            bool chartWall = is3D;
            bool chartFloor = false;
            // Fixed defaults handed to the constructor as BarWidthDefault and BarDistanceDefault.
            int barWidth = 89;
            int barDistance = 0;
            return new SupportedChartProperties(title, userAxisTitles, horzAxisTitle, vertAxisTitle, legend, dataLabels, horzAxis, vertAxis, horzGridlines, vertGridlines, plotArea, chartWall, chartFloor, barWidth, barDistance);
        }
    }

    /// <summary>
    /// A list of the visual properties of a chart that it supports.
    /// </summary>
    public class SupportedChartProperties
    {
        /// <summary>
        /// Each enum is a flag set of the options a chart offers. NONE is 0x01, a real choice to
        /// show nothing, while NOT_SUPPORTED is 0, an empty set. HasFlag(NOT_SUPPORTED) is true for
        /// any value, so test for support by comparing with NOT_SUPPORTED instead.
        /// </summary>
        [Flags]
        // ReSharper disable once InconsistentNaming
        public enum TITLE
        {
            NONE = 0x01,
            OVERLAY = 0x02,
            ABOVE = 0x04,

            /// <summary>
            /// ALL combines every option except NOT_SUPPORTED; TITLE.ALL is 0x07.
            /// </summary>
            ALL = NONE | OVERLAY | ABOVE,

            NOT_SUPPORTED = 0,
        };

        /// <summary>
        /// Set only by the constructor, like every property here, so an instance does not change
        /// once built.
        /// </summary>
        public TITLE Title { get; private set; }

        // for the rest of these, NOT_SUPPORTED should be false.

        public bool UserAxisTitles { get; private set; }

        /// <summary>
        /// Titles for the horizontal axis can be none, above or below; pies get NOT_SUPPORTED.
        /// </summary>
        [Flags]
        // ReSharper disable once InconsistentNaming
        public enum HORZ_AXIS_TITLE
        {
            NONE = 0x01,
            ABOVE = 0x02,
            BELOW = 0x04,

            ALL = NONE | ABOVE | BELOW,

            NOT_SUPPORTED = 0,
        };
        public HORZ_AXIS_TITLE HorzAxisTitle { get; private set; }

        /// <summary>
        /// NORMAL, VERTICAL and HORIZONTAL are separate bits, so several can be offered at once.
        /// The provider offers only NONE and NORMAL.
        /// </summary>
        [Flags]
        // ReSharper disable once InconsistentNaming
        public enum VERT_AXIS_TITLE
        {
            NONE = 0x01,
            NORMAL = 0x02,
            VERTICAL = 0x04,
            HORIZONTAL = 0x08,

            ALL = NONE | NORMAL | VERTICAL | HORIZONTAL,

            NOT_SUPPORTED = 0,
        };
        public VERT_AXIS_TITLE VertAxisTitle { get; private set; }

        /// <summary>
        /// LEGEND uses the bits 0x01 to 0x40, which gives ALL the value 0x7F.
        /// </summary>
        [Flags]
        public enum LEGEND
        {
            NONE = 0x01,
            LEFT = 0x02,
            TOP = 0x04,
            RIGHT = 0x08,
            BOTTOM = 0x10,
            OVERLAY_LEFT = 0x20,
            OVERLAY_RIGHT = 0x40,

            ALL = NONE | LEFT | TOP | RIGHT | BOTTOM | OVERLAY_LEFT | OVERLAY_RIGHT,

            NOT_SUPPORTED = 0,
        };
        public LEGEND Legend { get; private set; }

        // specifies whether each supports no numbers, centered, inside or outside the graph itself, left or right in bar/line, above or below in line.
        [Flags]
        // ReSharper disable once InconsistentNaming
        public enum DATA_LABELS
        {
            /// <summary>
            /// Ten positions from 0x01 to 0x200, so ALL is 0x3FF.
            /// </summary>
            NONE = 0x01,
            CENTER = 0x02,
            INSIDE_END = 0x04,
            INSIDE_BASE = 0x08,
            OUTSIDE_END = 0x10,
            LEFT = 0x20,
            RIGHT = 0x40,
            ABOVE = 0x80,
            BELOW = 0x100,
            BEST_FIT = 0x200,

            ALL = NONE | CENTER | INSIDE_END | INSIDE_BASE | OUTSIDE_END | LEFT | RIGHT | ABOVE | BELOW | BEST_FIT,

            NOT_SUPPORTED = 0,
        };
        public DATA_LABELS DataLabels { get; private set; }

        /// <summary>
        /// The options are the axis direction and whether labels show; ALL is 0x0F.
        /// </summary>
        [Flags]
        // ReSharper disable once InconsistentNaming
        public enum HORZ_AXIS
        {
            NONE = 0x01,
            // must always be low to high absolute left to right.
            LEFT_TO_RIGHT = 0x02,
            RIGHT_TO_LEFT = 0x04,
            NO_LABELS = 0x08,		// if the values are the same.

            ALL = NONE | LEFT_TO_RIGHT | RIGHT_TO_LEFT | NO_LABELS,
            NOT_SUPPORTED = 0,
        };
        public HORZ_AXIS HorzAxis { get; private set; }

        /// <summary>
        /// The options are the scale used on the value axis; ALL is 0x3F.
        /// </summary>
        [Flags]
        // ReSharper disable once InconsistentNaming
        public enum VERT_AXIS
        {
            NONE = 0x01,
            STANDARD = 0x02,	// actual
            THOUSANDS = 0x04,	// thousands, that is all numbers > 1000 will be ** /1000, if ALL are > 1000
            MILLIONS = 0x08,	// millions 
            BILLIONS = 0x10,	// billions 
            LOG = 0x20,

            ALL = NONE | STANDARD | THOUSANDS | MILLIONS | BILLIONS | LOG,
            NOT_SUPPORTED = 0,
        };
        public VERT_AXIS VertAxis { get; private set; }

        /// <summary>
        /// Shared by both axes; BOTH is its own bit rather than MAJOR | MINOR.
        /// </summary>
        [Flags]
        // ReSharper disable once InconsistentNaming
        public enum GRID_LINES
        {
            NONE = 0x01,
            MAJOR = 0x02,
            MINOR = 0x04,
            BOTH = 0x08,

            ALL = NONE | MAJOR | MINOR | BOTH,
            NOT_SUPPORTED = 0,
        };

        public GRID_LINES HorzGridlines { get; private set; }

        /// <summary>
        /// Kept apart from HorzGridlines so each axis can differ, though the provider gives both
        /// the same value.
        /// </summary>
        public GRID_LINES VertGridlines { get; private set; }
        /// <summary>
        /// PlotArea, ChartWall and ChartFloor say whether that chart element is offered.
        /// </summary>
        public bool PlotArea { get; private set; }

        public bool ChartWall { get; private set; }

        public bool ChartFloor { get; private set; }

        public int BarWidthDefault { get; private set; }

        public int BarDistanceDefault { get; private set; }

        /// <summary>
        /// Takes every value in the order of the properties. No checks are made, so a caller may
        /// pass any flag combination.
        /// </summary>
        public SupportedChartProperties(TITLE title, bool userAxisTitles, HORZ_AXIS_TITLE horzAxisTitle,
                                        VERT_AXIS_TITLE vertAxisTitle, LEGEND legend,
                                        DATA_LABELS dataLabels,
                                        HORZ_AXIS horzAxis, VERT_AXIS vertAxis,
                                        GRID_LINES horzGridlines, GRID_LINES vertGridlines,
                                        bool plotArea, bool chartWall, bool chartFloor,
                                        int barWidth, int barDistance)
        {
            this.Title = title;
            this.UserAxisTitles = userAxisTitles;
            this.HorzAxisTitle = horzAxisTitle;
            this.VertAxisTitle = vertAxisTitle;
            this.Legend = legend;
            this.DataLabels = dataLabels;
            this.HorzAxis = horzAxis;
            this.VertAxis = vertAxis;
            this.HorzGridlines = horzGridlines;
            this.VertGridlines = vertGridlines;
            this.PlotArea = plotArea;
            this.ChartWall = chartWall;
            this.ChartFloor = chartFloor;
            this.BarWidthDefault = barWidth;
            this.BarDistanceDefault = barDistance;
        }
    }
}
