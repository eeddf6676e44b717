using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Linq;


namespace ElraNo.net.obteren.arrow.charts
{
    /// <summary>
    /// Defines all the information needed to setup buttons and pictures for graph types.
    /// </summary>
    public class ChartTypeCmd : ChartBaseCmd
    {
        /// <summary>
        /// List of all type commands (one for each graph type setup - line, bar, pie).
        /// </summary>
        private static List<ChartTypeCmd> typeCommands = null;

        /// <summary>
        /// all the Chart SubCmds for the different variations.
        /// </summary>
        private readonly List<ChartTypeSubHeader> subHeaders;

        /// <summary>
        /// The toolbar bitmap.
        /// </summary>
        private readonly Bitmap toolbar;

        /// <summary>
        /// The grey toolbar bitmap.
        /// </summary>
        private readonly Bitmap greyToolbar;

        /// <summary>
        /// Construct the ChartType command with the information from the command it is based on.
        /// </summary>
        /// <param name="command">command type.</param>
        /// <param name="title">The command title.</param>
        /// <param name="tooltip">command tooltip text.</param>
        /// <param name="bmpButton">The command button bitmap</param>
        /// <param name="bmpToolbar">The command toolbar bitmap</param>
        /// <param name="bmpGreyToolbar">The grey command toolbar bitmap.</param>
        /// <param name="subHeaders">all the Chart SubCmds for the different variations.</param>
        public ChartTypeCmd(string command, string title, string tooltip, Bitmap bmpButton, Bitmap bmpToolbar, Bitmap bmpGreyToolbar, IList<ChartTypeSubHeader> subHeaders)
            : base(command, title, tooltip, bmpButton)
        {
            this.subHeaders = new List<ChartTypeSubHeader>(subHeaders);
            this.toolbar = bmpToolbar;
            this.greyToolbar = bmpGreyToolbar;

            foreach (ChartTypeSubHeader h in subHeaders)
                h.SetParent(this);
        }

        /// <summary>
        /// Gets - get the toolbar bitmap.
        /// </summary>
        public Bitmap Toolbar
        {
            get { return toolbar; }
        }

        /// <summary>
        /// Gets - get the grey toolbar bitmap.
        /// </summary>
        public Bitmap GreyToolbar
        {
            get { return greyToolbar; }
        }

        /// <summary>
        /// Gets - get the list of all Chart SubCmds for the different variations.
        /// </summary>
        public List<ChartTypeSubHeader> SubHeaders
        {
            get { return subHeaders; }
        }

        /// <summary>
        /// Gets list of ChartTypeCmds for all the types charts we can do.
        /// </summary>
        /// <returns>array list of commands.</returns>
        public static List<ChartTypeCmd> AllGraphs
        {
            get
            {
                if (typeCommands != null)
                    return typeCommands;

                typeCommands = new List<ChartTypeCmd>();
                List<ChartTypeSubHeader> syncSubHeaders = new List<ChartTypeSubHeader>();
                // do column setups
                List<ChartTypeSubCmd> syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("column:standard", "Clustered Column", "Compare values across categories", "column.detail1.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("column:clustered", "Clustered Column", "Compare values across categories", "column.detail1.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("column:stacked", "Stacked Column", "Compare the contribution of each value to the total across categories", "column.detail2.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("column:100-stacked", "100% Stacked Column", "Compare the percentage of each value to the total across categories", "column.detail3.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubHeaders.Add(new ChartTypeSubHeader("2-D Column", syncSubCmds));
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("column:3d-clustered", "3-D Clustered Column", "Compare values across categories", "column.detail4.png", "X Axis data", ChartSelect.DATA.CATEGORY, "Y Axis data", ChartSelect.DATA.NUMBER, true, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("column:3d-stacked", "3-D Stacked Column", "Compare the contribution of each value to the total across categories", "column.detail5.png", "X Axis data", ChartSelect.DATA.CATEGORY, "Y Axis data", ChartSelect.DATA.NUMBER, true, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("column:3d-100-stacked", "3-D 100% Stacked Column", "Compare the percentage of each value to the total across categories", "column.detail6.png", "X Axis data", ChartSelect.DATA.CATEGORY, "Y Axis data", ChartSelect.DATA.NUMBER, true, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("column:3d", "3-D Column", "Compare values across categories in 3-D", "column.detail7.png", "X Axis data", ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE, "Y Axis data", ChartSelect.DATA.NUMBER, true, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubHeaders.Add(new ChartTypeSubHeader("3-D Column", syncSubCmds));
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("column:cylinder-clustered", "Clustered Cylinder", "Compare values across categories", "column.detail8.png", "X Axis data", ChartSelect.DATA.CATEGORY, "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("column:cylinder-stacked", "Stacked Cylinder", "Compare the contribution of each value to the total across categories", "column.detail9.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("column:cylinder-100-stacked", "100% Stacked Cylinder", "Compare the percentage of each value to the total across categories", "column.detail10.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("column:3d-cylinder", "3-D Cylinder", "Compare values across categories in 3-D", "column.detail11.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), "Y Axis data", ChartSelect.DATA.NUMBER, true, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubHeaders.Add(new ChartTypeSubHeader("Cylinder", syncSubCmds));
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("column:cone-clustered", "Clustered Cone", "Compare values across categories", "column.detail12.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("column:cone-stacked", "Stacked Cone", "Compare the contribution of each value to the total across categories", "column.detail13.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("column:cone-100-stacked", "100% Stacked Cone", "Compare the percentage of each value to the total across categories", "column.detail14.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("column:3d-cone", "3-D Cone", "Compare values across categories in 3-D", "column.detail15.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), "Y Axis data", ChartSelect.DATA.NUMBER, true, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubHeaders.Add(new ChartTypeSubHeader("Cone", syncSubCmds));
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("column:pyramid-clustered", "Clustered Pyramid", "Compare values across categories", "column.detail16.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("column:pyramid-stacked", "Stacked Pyramid", "Compare the contribution of each value to the total across categories", "column.detail17.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("column:pyramid-100-stacked", "100% Stacked Pyramid", "Compare the percentage of each value to the total across categories", "column.detail18.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("column:3d-pyramid", "3-D Pyramid", "Compare values across categories in 3-D", "column.detail19.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), "Y Axis data", ChartSelect.DATA.NUMBER, true, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubHeaders.Add(new ChartTypeSubHeader("Pyramid", syncSubCmds));

                typeCommands.Add(MakeCmd("column", "Column", "Select a column chart style", "column", syncSubHeaders));

                // do line
                syncSubHeaders = new List<ChartTypeSubHeader>();
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("line:standard", "Line", "Display trend over time or ordered categories", "line.detail_1.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, true, true, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("line:stacked", "Stacked Line", "Display the trend of the contribution of each value over time or ordered categories", "line.detail_2.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, true, true, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("line:100-stacked", "100% Stacked Line", "Display the percentage of the contribution of each value over time or ordered categories", "line.detail_3.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, true, true, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("line:line-markers", "Line with Markers", "Display trend over time or ordered categories", "line.detail_4.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, true, true, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("line:stacked-markers", "Stacked Line with Markers", "Display the trend of the contribution of each value over time or ordered categories", "line.detail_5.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, true, true, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("line:100-stacked-markers", "100% Stacked Line with Markers", "Display the percentage of the contribution of each value over time or ordered categories", "line.detail_6.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, true, true, ChartTypeSubCmd.Orient.vertical));
                syncSubHeaders.Add(new ChartTypeSubHeader("2-D Line", syncSubCmds));
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("line:3d-standard", "3-D Line", "Display trend over time or ordered categories in 3-D", "line.detail_7.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, true, true, false, ChartTypeSubCmd.Orient.vertical));
                syncSubHeaders.Add(new ChartTypeSubHeader("3-D Line", syncSubCmds));

                typeCommands.Add(MakeCmd("line", "Line", "Select a line chart style", "line", syncSubHeaders));

                // do pie
                syncSubHeaders = new List<ChartTypeSubHeader>();
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("pie:standard", "Pie", "Display the contribution of each value to the total", "pie.detail_1.png", "Wedge title", ChartSelect.DATA.CATEGORY, "Wedge value", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.pie));
                syncSubCmds.Add(MakeSubCmd("pie:exploded", "Exploded Pie", "Display the contribution of each value to a total while emphasizing individual values", "pie.detail_4.png", "Wedge title", ChartSelect.DATA.CATEGORY, "Wedge value", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.pie));
                syncSubCmds.Add(MakeSubCmd("pie:pie-pie", "Pie of Pie", "Extract some values from the main pie and combine them into a second pie", "pie.detail_3.png", "Wedge title", ChartSelect.DATA.CATEGORY, "Wedge value", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.pie));
                syncSubCmds.Add(MakeSubCmd("pie:bar", "Bar of Pie", "Extract some values from the main pie and combine them into a stacked bar", "pie.detail_6.png", "Wedge title", ChartSelect.DATA.CATEGORY, "Wedge value", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.pie));
                syncSubHeaders.Add(new ChartTypeSubHeader("2-D Pie", syncSubCmds));
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("pie:3d-standard", "3-D Pie", "Display the contribution of each value to the total", "pie.detail_2.png", "Wedge title", ChartSelect.DATA.CATEGORY, "Wedge value", ChartSelect.DATA.NUMBER, true, false, false, ChartTypeSubCmd.Orient.pie));
                syncSubCmds.Add(MakeSubCmd("pie:3d-exploded", "3-D Exploded Pie", "Display the contribution of each value to a total while emphasizing individual values", "pie.detail_5.png", "Wedge title", ChartSelect.DATA.CATEGORY, "Wedge value", ChartSelect.DATA.NUMBER, true, false, false, ChartTypeSubCmd.Orient.pie));
                syncSubHeaders.Add(new ChartTypeSubHeader("3-D Pie", syncSubCmds));

                typeCommands.Add(MakeCmd("pie", "Pie", "Select a pie chart style", "pie", syncSubHeaders));

                // do bar
                syncSubHeaders = new List<ChartTypeSubHeader>();
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("bar:clustered", "Clustered Bar", "Compare values across categories", "bar.detail_1.png", "Base (Y) Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "X Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.horizontal));
                syncSubCmds.Add(MakeSubCmd("bar:stacked", "Stacked Bar", "Compare the contribution of each value to the total across categories", "bar.detail_2.png", "Base (Y) Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "X Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.horizontal));
                syncSubCmds.Add(MakeSubCmd("bar:100-stacked", "100% Stacked Bar", "Compare the percentage of each value to the total across categories", "bar.detail_3.png", "Base (Y) Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "X Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.horizontal));
                syncSubHeaders.Add(new ChartTypeSubHeader("2-D Bar", syncSubCmds));
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("bar:3d-clustered", "3-D Clustered Bar", "Compare values across categories", "bar.detail_4.png", "Base (Y) Axis data", ChartSelect.DATA.CATEGORY, "X Axis data", ChartSelect.DATA.NUMBER, true, false, false, ChartTypeSubCmd.Orient.horizontal));
                syncSubCmds.Add(MakeSubCmd("bar:3d-stacked", "3-D Stacked Bar", "Compare the contribution of each value to the total across categories", "bar.detail_5.png", "Base (Y) Axis data", ChartSelect.DATA.CATEGORY, "X Axis data", ChartSelect.DATA.NUMBER, true, false, false, ChartTypeSubCmd.Orient.horizontal));
                syncSubCmds.Add(MakeSubCmd("bar:3d-100-stacked", "3-D 100% Stacked Bar", "Compare the percentage of each value to the total across categories", "bar.detail_6.png", "Base (Y) Axis data", ChartSelect.DATA.CATEGORY, "X Axis data", ChartSelect.DATA.NUMBER, true, false, false, ChartTypeSubCmd.Orient.horizontal));
                syncSubHeaders.Add(new ChartTypeSubHeader("3-D Bar", syncSubCmds));
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("bar:cylinder-clustered", "Clustered Horizontal Cylinder", "Compare values across categories", "bar.detail_7.png", "Base (Y) Axis data", ChartSelect.DATA.CATEGORY, "X Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.horizontal));
                syncSubCmds.Add(MakeSubCmd("bar:cylinder-stacked", "Stacked HorizontalCylinder", "Compare the contribution of each value to the total across categories", "bar.detail_8.png", "X Axis data", ChartSelect.DATA.NUMBER, "Y Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), false, false, false, ChartTypeSubCmd.Orient.horizontal));
                syncSubCmds.Add(MakeSubCmd("bar:cylinder-100-stacked", "100% Stacked HorizontalCylinder", "Compare the percentage of each value to the total across categories", "bar.detail_9.png", "X Axis data", ChartSelect.DATA.NUMBER, "Y Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), false, false, false, ChartTypeSubCmd.Orient.horizontal));
                syncSubHeaders.Add(new ChartTypeSubHeader("Cylinder", syncSubCmds));
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("bar:cone-clustered", "Clustered HorizontalCone", "Compare values across categories", "bar.detail_10.png", "X Axis data", ChartSelect.DATA.NUMBER, "Y Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), false, false, false, ChartTypeSubCmd.Orient.horizontal));
                syncSubCmds.Add(MakeSubCmd("bar:cone-stacked", "Stacked HorizontalCone", "Compare the contribution of each value to the total across categories", "bar.detail_11.png", "X Axis data", ChartSelect.DATA.NUMBER, "Y Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), false, false, false, ChartTypeSubCmd.Orient.horizontal));
                syncSubCmds.Add(MakeSubCmd("bar:cone-100-stacked", "100% Stacked HorizontalCone", "Compare the percentage of each value to the total across categories", "bar.detail_12.png", "X Axis data", ChartSelect.DATA.NUMBER, "Y Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), false, false, false, ChartTypeSubCmd.Orient.horizontal));
                syncSubHeaders.Add(new ChartTypeSubHeader("Cone", syncSubCmds));
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("bar:pyramid-clustered", "Clustered HorizontalPyramid", "Compare values across categories", "bar.detail_13.png", "X Axis data", ChartSelect.DATA.NUMBER, "Y Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), false, false, false, ChartTypeSubCmd.Orient.horizontal));
                syncSubCmds.Add(MakeSubCmd("bar:pyramid-stacked", "Stacked HorizontalPyramid", "Compare the contribution of each value to the total across categories", "bar.detail_14.png", "X Axis data", ChartSelect.DATA.NUMBER, "Y Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), false, false, false, ChartTypeSubCmd.Orient.horizontal));
                syncSubCmds.Add(MakeSubCmd("bar:pyramid-100-stacked", "100% Stacked HorizontalPyramid", "Compare the percentage of each value to the total across categories", "bar.detail_15.png", "X Axis data", ChartSelect.DATA.NUMBER, "Y Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE), false, false, false, ChartTypeSubCmd.Orient.horizontal));
                syncSubHeaders.Add(new ChartTypeSubHeader("Pyramid", syncSubCmds));

                typeCommands.Add(MakeCmd("bar", "Bar", "Select a bar chart style", "bar", syncSubHeaders));

                // do area
                syncSubHeaders = new List<ChartTypeSubHeader>();
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("area:standard", "Area", "Display trend over time or ordered categories", "area.detail_1.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("area:stacked", "Stacked Area", "Display the trend of the contribution of each value over time or ordered categories", "area.detail_2.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("area:100-stacked", "100% Stacked Area", "Display the percentage of the contribution of each value over time or ordered categories", "area.detail_3.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubHeaders.Add(new ChartTypeSubHeader("2-D Area", syncSubCmds));
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("area:3d-standard", "3-D Area", "Display trend over time or ordered categories", "area.detail_4.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, true, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("area:3d-stacked", "3-D Stacked Area", "Display the trend of the contribution of each value over time or ordered categories", "area.detail_5.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, true, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("area:3d-100-stacked", "3-D 100% Stacked Area", "Display the percentage of the contribution of each value over time or ordered categories", "area.detail_6.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, true, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubHeaders.Add(new ChartTypeSubHeader("3-D Area", syncSubCmds));

                typeCommands.Add(MakeCmd("area", "Area", "Select an area chart style", "area", syncSubHeaders));

                // do scatter
                syncSubHeaders = new List<ChartTypeSubHeader>();
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("xy:markers", "Scatter with only Markers", "Compare pairs of values", "scatter.detail_1.png", "X Axis data", (ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("xy:markers-smooth", "Scatter with Smooth Lines and Markers", "Compare pairs of values", "scatter.detail_2.png", "X Axis data", (ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("xy:smooth", "Scatter with Smooth Lines", "Compare pairs of values", "scatter.detail_3.png", "X Axis data", (ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("xy:markers-straight", "Scatter with Straight Lines and Markers", "Compare pairs of values", "scatter.detail_4.png", "X Axis data", (ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("xy:straight", "Scatter with Straight Lines", "Compare pairs of values", "scatter.detail_5.png", "X Axis data", (ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubHeaders.Add(new ChartTypeSubHeader("Scatter", syncSubCmds));

                typeCommands.Add(MakeCmd("xy", "Scatter", "Select a scatter chart style", "scatter", syncSubHeaders));

                // do stock
                syncSubHeaders = new List<ChartTypeSubHeader>();
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("stock:hlc", "High Low Close", "Display stock market data", "stock.detail_1.png", "Date", ChartSelect.DATA.DATE, "High", ChartSelect.DATA.NUMBER, "Low", ChartSelect.DATA.NUMBER, "Close", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("stock:ohlc", "Open High Low Close", "Display stock market data", "stock.detail_2.png", "Date", ChartSelect.DATA.DATE, "Open", ChartSelect.DATA.NUMBER, "High", ChartSelect.DATA.NUMBER, "Low", ChartSelect.DATA.NUMBER, "Close", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("stock:hlcv", "Volume High Low Close", "Display stock market data", "stock.detail_3.png", "Date", ChartSelect.DATA.DATE, "High", ChartSelect.DATA.NUMBER, "Low", ChartSelect.DATA.NUMBER, "Close", ChartSelect.DATA.NUMBER, "Volume", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("stock:ohlcv", "Volume Open High Low Close", "Display stock market data", "stock.detail_4.png", "Date", ChartSelect.DATA.DATE, "Open", ChartSelect.DATA.NUMBER, "High", ChartSelect.DATA.NUMBER, "Low", ChartSelect.DATA.NUMBER, "Close", ChartSelect.DATA.NUMBER, "Volume", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubHeaders.Add(new ChartTypeSubHeader("Stock", syncSubCmds));

                typeCommands.Add(MakeCmd("stock", "Stock", "Select a stock chart style", "stock", syncSubHeaders));

                // do surface
                syncSubHeaders = new List<ChartTypeSubHeader>();
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("surface:standard", "3-D Surface", "Show trends in values", "surface.detail_1.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("surface:wireframe-standard", "Wireframe 3-D Surface", "Show trends in values", "surface.detail_2.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("surface:contour", "Contour", "Show trends in values", "surface.detail_3.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("surface:wireframe-contour", "Wireframe Contour", "Show trends in values", "surface.detail_4.png", "X Axis data", (ChartSelect.DATA.CATEGORY | ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubHeaders.Add(new ChartTypeSubHeader("Surface", syncSubCmds));

                typeCommands.Add(MakeCmd("surface", "Surface", "Select a surface chart style", "surface", syncSubHeaders));

                // do Doughnut
                syncSubHeaders = new List<ChartTypeSubHeader>();
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("doughnut:standard", "Doughnut", "Display the contribution of each value to a total like a pie chart, but it can contain multiple series", "doughnut.detail_1.png", "Wedge title", ChartSelect.DATA.CATEGORY, "Wedge value", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.pie));
                syncSubCmds.Add(MakeSubCmd("doughnut:exploded", "Exploded Doughnut", "Display the contribution of each value to a total while emphasizing like an exploded pie chart, but it can contain multiple series", "doughnut.detail_2.png", "Wedge title", ChartSelect.DATA.CATEGORY, "Wedge value", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.pie));
                syncSubHeaders.Add(new ChartTypeSubHeader("Doughnut", syncSubCmds));

                typeCommands.Add(MakeCmd("doughnut", "Doughnut", "Select a doughnut chart style", "doughnut", syncSubHeaders));

                // do Bubble
                syncSubHeaders = new List<ChartTypeSubHeader>();
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("bubble:standard", "Bubble", "Scatter graph with 3 datasets.", "bubble.detail_1.png", "X Axis data", ChartSelect.DATA.NUMBER, "Y Axis data", ChartSelect.DATA.NUMBER, "Bubble size", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("bubble:3d-standard", "3-D Bubble", "Scatter graph with 3 datasets.", "bubble.detail_2.png", "X Axis data", ChartSelect.DATA.NUMBER, "Y Axis data", ChartSelect.DATA.NUMBER, "Bubble size", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubHeaders.Add(new ChartTypeSubHeader("Bubble", syncSubCmds));

                typeCommands.Add(MakeCmd("bubble", "Bubble", "Select a bubble chart style", "bubble", syncSubHeaders));

                // do Radar
                syncSubHeaders = new List<ChartTypeSubHeader>();
                syncSubCmds = new List<ChartTypeSubCmd>();
                syncSubCmds.Add(MakeSubCmd("radar:standard", "Radar", "Display values relative to a center point.", "radar.detail_1.png", "X Axis data", (ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("radar:markers", "Radar with Markers", "Display values relative to a center point.", "radar.detail_2.png", "X Axis data", (ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubCmds.Add(MakeSubCmd("radar:filled", "Filled Radar", "Display values relative to a center point.", "radar.detail_3.png", "X Axis data", (ChartSelect.DATA.DATE | ChartSelect.DATA.NUMBER), "Y Axis data", ChartSelect.DATA.NUMBER, false, false, false, ChartTypeSubCmd.Orient.vertical));
                syncSubHeaders.Add(new ChartTypeSubHeader("Radar", syncSubCmds));

                typeCommands.Add(MakeCmd("radar", "Radar", "Select a radar chart style", "radar", syncSubHeaders));

                return typeCommands;
            }
        }

        /// <summary>
        /// Gets - get a Chart SubCmd by name. Can be used after calling AllGraphs.
        /// </summary>
        /// <param name="type">the sub command name.</param>
        /// <returns>the matching sub command, or null if none.</returns>
        public static ChartTypeSubCmd GetSubCmdFromAllGraphs(string type)
        {
            return AllGraphs.SelectMany(chartTypeCmd => chartTypeCmd.SubHeaders).SelectMany(subHeader => subHeader.SubCmds.Where(subCmd => subCmd.Command == type)).FirstOrDefault();
        }

        /// <summary>
        /// Removes a given command (chart Type) from the list of all graphs.
        /// </summary>
        /// <param name="list">all graphs</param>
        /// <param name="command">command to remove</param>
        public static void RemoveCommand(List<ChartTypeCmd> list, string command)
        {
            command += ":";
            foreach (ChartTypeCmd g in list)
            {
                if (g.SubHeaders[0].SubCmds[0].Command.StartsWith(command))
                {
                    list.Remove(g);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes a given sub-command (sub chart Type) from the list of all graphs.
        /// </summary>
        /// <param name="list">all graphs</param>
        /// <param name="command">command to remove</param>
        public static void RemoveSubCommand(List<ChartTypeCmd> list, string command)
        {
            foreach (ChartTypeCmd g in list)
            {
                foreach (ChartTypeSubHeader h in g.SubHeaders)
                {
                    foreach (ChartTypeSubCmd s in h.SubCmds)
                    {
                        if (s.Command == command)
                        {
                            // found one to remove
                            h.SubCmds.Remove(s);
                            if (h.SubCmds.Count == 0)
                            {
                                // removed last command
                                g.SubHeaders.Remove(h);
                                if (g.SubHeaders.Count == 0)
                                    list.Remove(g);
                            }

                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Create a new ChartTypeCmd (chart Type command).
        /// </summary>
        /// <param name="command">command type.</param>
        /// <param name="title">button or menu text.</param>
        /// <param name="tooltip">command tooltip text.</param>
        /// <param name="dirname">directory with the chart images.</param>
        /// <param name="headers">all the Chart SubCmds for the different variations.</param>
        /// <returns>The new ChartTypeCmd.</returns>
        private static ChartTypeCmd MakeCmd(string command, string title, string tooltip, string dirname, IList<ChartTypeSubHeader> headers)
        {
            Bitmap bmpButton = GetButtonBitmap("ElraNo.net.obteren.arrow.charts.images." + dirname + ".button.png");
            Bitmap bmpToolbar = GetButtonBitmap("ElraNo.net.obteren.arrow.charts.images." + dirname + ".toolbar.png");
            Bitmap bmpGreyToolbar = GetButtonBitmap("ElraNo.net.obteren.arrow.charts.images." + dirname + ".toolbar_grey.png");
            return new ChartTypeCmd(command, title, tooltip, bmpButton, bmpToolbar, bmpGreyToolbar, headers);
        }

        /// <summary>
        /// Create a new sub command (chart Type sub command), a single type.
        /// </summary>
        /// <param name="command">command type.</param>
        /// <param name="title">button or menu text.</param>
        /// <param name="tooltip">command tooltip text.</param>
        /// <param name="filename">filename of the sample image.</param>
        /// <param name="prompt">Data desc.</param>
        /// <param name="type">Type data that can go in (can be or'ed together).</param>
        /// <param name="is3d">Is this 3d graph?</param>
        /// <param name="canShowDropLines">Can this graph show drop lines?</param>
        /// <param name="canShowUpDown">Can this graph show up-down bars?</param>
        /// <param name="orientation">Orientation the graph should be in.</param>
        /// <returns>The new ChartTypeSubCmd.</returns>
        private static ChartTypeSubCmd MakeSubCmd(string command, string title, string tooltip, string filename, string prompt, ChartSelect.DATA type, bool is3d, bool canShowDropLines, bool canShowUpDown, ChartTypeSubCmd.Orient orientation)
        {
            Bitmap bmpButton = GetButtonBitmap("ElraNo.net.obteren.arrow.charts.images." + filename);
            return new ChartTypeSubCmd(command, title, tooltip, bmpButton, new[] { new ChartTypeSubElement(prompt, type) }, is3d, canShowDropLines, canShowUpDown, orientation);
        }

        /// <summary>
        /// Create a new sub command (chart Type sub command), 2 types.
        /// </summary>
        /// <param name="command">command type.</param>
        /// <param name="title">button or menu text.</param>
        /// <param name="tooltip">command tooltip text.</param>
        /// <param name="filename">filename of the sample image.</param>
        /// <param name="prompt1">Data desc for data 1.</param>
        /// <param name="type1">Type data that can go in for data 1 (can be or'ed together).</param>
        /// <param name="prompt2">Data desc for data 2.</param>
        /// <param name="type2">Type data that can go in for data 2 (can be or'ed together).</param>
        /// <param name="is3d">Is this 3d graph?</param>
        /// <param name="canShowDropLines">Can this graph show drop lines?</param>
        /// <param name="canShowUpDown">Can this graph show up-down bars?</param>
        /// <param name="orientation">Orientation the graph should be in.</param>
        /// <returns>The new ChartTypeSubCmd.</returns>
        private static ChartTypeSubCmd MakeSubCmd(string command, string title, string tooltip, string filename, string prompt1, ChartSelect.DATA type1, string prompt2, ChartSelect.DATA type2, bool is3d, bool canShowDropLines, bool canShowUpDown, ChartTypeSubCmd.Orient orientation)
        {
            Bitmap bmpButton = GetButtonBitmap("ElraNo.net.obteren.arrow.charts.images." + filename);
            return new ChartTypeSubCmd(command, title, tooltip, bmpButton, new[] { new ChartTypeSubElement(prompt1, type1), new ChartTypeSubElement(prompt2, type2) }, is3d, canShowDropLines, canShowUpDown, orientation);
        }

        /// <summary>
        /// Create a new sub command (chart Type sub command), 3 types.
        /// </summary>
        /// <param name="command">command type.</param>
        /// <param name="title">button or menu text.</param>
        /// <param name="tooltip">command tooltip text.</param>
        /// <param name="filename">filename of the sample image.</param>
        /// <param name="prompt1">Data desc for data 1.</param>
        /// <param name="type1">Type data that can go in for data 1 (can be or'ed together).</param>
        /// <param name="prompt2">Data desc for data 2.</param>
        /// <param name="type2">Type data that can go in for data 2 (can be or'ed together).</param>
        /// <param name="prompt3">Data desc for data 3.</param>
        /// <param name="type3">Type data that can go in for data 3 (can be or'ed together).</param>
        /// <param name="is3d">Is this 3d graph?</param>
        /// <param name="canShowDropLines">Can this graph show drop lines?</param>
        /// <param name="canShowUpDown">Can this graph show up-down bars?</param>
        /// <param name="orientation">Orientation the graph should be in.</param>
        /// <returns>The new ChartTypeSubCmd.</returns>
        private static ChartTypeSubCmd MakeSubCmd(string command, string title, string tooltip, string filename, string prompt1, ChartSelect.DATA type1, string prompt2, ChartSelect.DATA type2, string prompt3, ChartSelect.DATA type3, bool is3d, bool canShowDropLines, bool canShowUpDown, ChartTypeSubCmd.Orient orientation)
        {
            Bitmap bmpButton = GetButtonBitmap("ElraNo.net.obteren.arrow.charts.images." + filename);
            return new ChartTypeSubCmd(command, title, tooltip, bmpButton, new[] { new ChartTypeSubElement(prompt1, type1), new ChartTypeSubElement(prompt2, type2), new ChartTypeSubElement(prompt3, type3) }, is3d, canShowDropLines, canShowUpDown, orientation);
        }

        /// <summary>
        /// Create a new sub command (chart Type sub command), 4 types.
        /// </summary>
        /// <param name="command">command type.</param>
        /// <param name="title">button or menu text.</param>
        /// <param name="tooltip">command tooltip text.</param>
        /// <param name="filename">filename of the sample image.</param>
        /// <param name="prompt1">Data desc for data 1.</param>
        /// <param name="type1">Type data that can go in for data 1 (can be or'ed together).</param>
        /// <param name="prompt2">Data desc for data 2.</param>
        /// <param name="type2">Type data that can go in for data 2 (can be or'ed together).</param>
        /// <param name="prompt3">Data desc for data 3.</param>
        /// <param name="type3">Type data that can go in for data 3 (can be or'ed together).</param>
        /// <param name="prompt4">Data desc for data 4.</param>
        /// <param name="type4">Type data that can go in for data 4 (can be or'ed together).</param>
        /// <param name="is3d">Is this 3d graph?</param>
        /// <param name="canShowDropLines">Can this graph show drop lines?</param>
        /// <param name="canShowUpDown">Can this graph show up-down bars?</param>
        /// <param name="orientation">Orientation the graph should be in.</param>
        /// <returns>The new ChartTypeSubCmd.</returns>
        private static ChartTypeSubCmd MakeSubCmd(string command, string title, string tooltip, string filename, string prompt1, ChartSelect.DATA type1, string prompt2, ChartSelect.DATA type2, string prompt3, ChartSelect.DATA type3, string prompt4, ChartSelect.DATA type4, bool is3d, bool canShowDropLines, bool canShowUpDown, ChartTypeSubCmd.Orient orientation)
        {
            Bitmap bmpButton = GetButtonBitmap("ElraNo.net.obteren.arrow.charts.images." + filename);
            return new ChartTypeSubCmd(command, title, tooltip, bmpButton, new[] { new ChartTypeSubElement(prompt1, type1), new ChartTypeSubElement(prompt2, type2), new ChartTypeSubElement(prompt3, type3), new ChartTypeSubElement(prompt4, type4) }, is3d, canShowDropLines, canShowUpDown, orientation);
        }

        /// <summary>
        /// Create a new sub command (chart Type sub command), 5 types.
        /// </summary>
        /// <param name="command">command type.</param>
        /// <param name="title">button or menu text.</param>
        /// <param name="tooltip">command tooltip text.</param>
        /// <param name="filename">filename of the sample image.</param>
        /// <param name="prompt1">Data desc for data 1.</param>
        /// <param name="type1">Type data that can go in for data 1 (can be or'ed together).</param>
        /// <param name="prompt2">Data desc for data 2.</param>
        /// <param name="type2">Type data that can go in for data 2 (can be or'ed together).</param>
        /// <param name="prompt3">Data desc for data 3.</param>
        /// <param name="type3">Type data that can go in for data 3 (can be or'ed together).</param>
        /// <param name="prompt4">Data desc for data 4.</param>
        /// <param name="type4">Type data that can go in for data 4 (can be or'ed together).</param>
        /// <param name="prompt5">Data desc for data 5.</param>
        /// <param name="type5">Type data that can go in for data 5 (can be or'ed together).</param>
        /// <param name="is3d">Is this 3d graph?</param>
        /// <param name="canShowDropLines">Can this graph show drop lines?</param>
        /// <param name="canShowUpDown">Can this graph show up-down bars?</param>
        /// <param name="orientation">Orientation the graph should be in.</param>
        /// <returns>The new ChartTypeSubCmd.</returns>
        private static ChartTypeSubCmd MakeSubCmd(string command, string title, string tooltip, string filename, string prompt1, ChartSelect.DATA type1, string prompt2, ChartSelect.DATA type2, string prompt3, ChartSelect.DATA type3, string prompt4, ChartSelect.DATA type4, string prompt5, ChartSelect.DATA type5, bool is3d, bool canShowDropLines, bool canShowUpDown, ChartTypeSubCmd.Orient orientation)
        {
            Bitmap bmpButton = GetButtonBitmap("ElraNo.net.obteren.arrow.charts.images." + filename);
            return new ChartTypeSubCmd(command, title, tooltip, bmpButton, new[] { new ChartTypeSubElement(prompt1, type1), new ChartTypeSubElement(prompt2, type2), new ChartTypeSubElement(prompt3, type3), new ChartTypeSubElement(prompt4, type4), new ChartTypeSubElement(prompt5, type5) }, is3d, canShowDropLines, canShowUpDown, orientation);
        }

        /// <summary>
        /// Create a new sub command (chart Type sub command), 6 types.
        /// </summary>
        /// <param name="command">command type.</param>
        /// <param name="title">button or menu text.</param>
        /// <param name="tooltip">command tooltip text.</param>
        /// <param name="filename">filename of the sample image.</param>
        /// <param name="prompt1">Data desc for data 1.</param>
        /// <param name="type1">Type data that can go in for data 1 (can be or'ed together).</param>
        /// <param name="prompt2">Data desc for data 2.</param>
        /// <param name="type2">Type data that can go in for data 2 (can be or'ed together).</param>
        /// <param name="prompt3">Data desc for data 3.</param>
        /// <param name="type3">Type data that can go in for data 3 (can be or'ed together).</param>
        /// <param name="prompt4">Data desc for data 4.</param>
        /// <param name="type4">Type data that can go in for data 4 (can be or'ed together).</param>
        /// <param name="prompt5">Data desc for data 5.</param>
        /// <param name="type5">Type data that can go in for data 5 (can be or'ed together).</param>
        /// <param name="prompt6">Data desc for data 6.</param>
        /// <param name="type6">Type data that can go in for data 6 (can be or'ed together).</param>
        /// <param name="is3d">Is this 3d graph?</param>
        /// <param name="canShowDropLines">Can this graph show drop lines?</param>
        /// <param name="canShowUpDown">Can this graph show up-down bars?</param>
        /// <param name="orientation">Orientation the graph should be in.</param>
        /// <returns>The new ChartTypeSubCmd.</returns>
        private static ChartTypeSubCmd MakeSubCmd(string command, string title, string tooltip, string filename, string prompt1, ChartSelect.DATA type1, string prompt2, ChartSelect.DATA type2, string prompt3, ChartSelect.DATA type3, string prompt4, ChartSelect.DATA type4, string prompt5, ChartSelect.DATA type5, string prompt6, ChartSelect.DATA type6, bool is3d, bool canShowDropLines, bool canShowUpDown, ChartTypeSubCmd.Orient orientation)
        {
            Bitmap bmpButton = GetButtonBitmap("ElraNo.net.obteren.arrow.charts.images." + filename);
            return new ChartTypeSubCmd(command, title, tooltip, bmpButton, new[] { new ChartTypeSubElement(prompt1, type1), new ChartTypeSubElement(prompt2, type2), new ChartTypeSubElement(prompt3, type3), new ChartTypeSubElement(prompt4, type4), new ChartTypeSubElement(prompt5, type5), new ChartTypeSubElement(prompt6, type6) }, is3d, canShowDropLines, canShowUpDown, orientation);
        }

        /// <summary>
        /// create a Bitmap from a resource 32x32 .png
        /// </summary>
        /// <param name="filename">the manifest resource name.</param>
        /// <returns>the bitmap, or null if the resource does not exist.</returns>
        private static Bitmap GetButtonBitmap(string filename)
        {
            Assembly a = Assembly.GetExecutingAssembly();
            using (Stream s = a.GetManifestResourceStream(filename))
            {
                if (s == null)
                    return null;

                using (Bitmap b = new Bitmap(s))
                    return new Bitmap(b);
            }
        }
    }
}
