/*
 * Builds the list of layout choices offered for one chart type, each choice pairing a layout
 * number, a preview image and a localized tooltip. GetLayouts picks the set by the chart command
 * string and creates every entry through MakeOp. MakeOp turns a short image file name into a full
 * embedded-resource name and hands it to GetButtonBitmap. GetButtonBitmap reads that resource from
 * this class's own assembly and returns a standalone copy of the bitmap, or null when no such
 * resource exists. Each call to GetLayouts loads its images afresh, so the lists it returns share
 * no bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ElraNo.Resources;

namespace ElraNo.net.obteren.arrow.charts
{
	/// <summary>
	/// One layout choice; its three fields are set once in the constructor and only read through
	/// properties afterwards.
	/// </summary>
	public class ChartOperation
	{
		/// <summary>
		/// Layout number as a string, from "1" up to the count of layouts for the chart type,
		/// matching the N in the layout_N image file name.
		/// </summary>
		private readonly String command;
		/// <summary>
		/// Preview image; null when the embedded resource named for it is missing, so readers must
		/// allow for a null thumbnail.
		/// </summary>
		private readonly Bitmap thumbnail;
		/// <summary>
		/// Localized text from GlobalStrings; several layouts of one chart type can share the same
		/// text, so it does not identify a layout on its own.
		/// </summary>
		private readonly String tooltip;

		/// <summary>
		/// Stores the arguments as given without checks, so any of them may be null.
		/// </summary>
		public ChartOperation (string command, Bitmap thumbnail, string tooltip)
		{
			this.command = command;
			this.thumbnail = thumbnail;
			this.tooltip = tooltip;
		}

		public String Command { get { return command; } }
		public Bitmap Thumbnail { get { return thumbnail; } }
		public String Tooltip { get { return tooltip; } }

		public static List<ChartOperation> GetLayouts(String chartCommand)
		{
			// A new list is built on every call, so a caller can change it without affecting later
			// calls.
			var ret = new List<ChartOperation>();
			switch (chartCommand)
			{
				// The first argument becomes Command for the caller, so keep it in step with the
				// layout_N part of the file name when adding or reordering entries.
				case "column":
					ret.Add(MakeOp("1", "column.layout_1.png", GlobalStrings.ChartOperation_TitleAbove_LegendRight));
					ret.Add(MakeOp("2", "column.layout_2.png", GlobalStrings.ChartOperation_TitleAbove_LegendAbove));
					ret.Add(MakeOp("3", "column.layout_3.png", GlobalStrings.ChartOperation_TitleAbove_LegendBelow));
					ret.Add(MakeOp("4", "column.layout_4.png", GlobalStrings.ChartOperation_NoTitle));
					ret.Add(MakeOp("5", "column.layout_5.png", GlobalStrings.ChartOperation_WithGrid));
					ret.Add(MakeOp("6", "column.layout_6.png", GlobalStrings.ChartOperation_NoLegend));
					ret.Add(MakeOp("7", "column.layout_7.png", GlobalStrings.ChartOperation_NoTitle_LegendRight));
					ret.Add(MakeOp("8", "column.layout_8.png", GlobalStrings.ChartOperation_TitleAbove_NoLegend));
					ret.Add(MakeOp("9", "column.layout_9.png", GlobalStrings.ChartOperation_StackedBars));
					ret.Add(MakeOp("10", "column.layout_10.png", GlobalStrings.ChartOperation_StackedBars));
					ret.Add(MakeOp("11", "column.layout_11.png", GlobalStrings.ChartOperation_NoTitle_LegendRight));
					break;
				case "line":
					ret.Add(MakeOp("1", "line.layout_1.png", GlobalStrings.ChartOperation_TitleAbove_LegendRight));
					ret.Add(MakeOp("2", "line.layout_2.png", GlobalStrings.ChartOperation_TitleAbove_LegendAbove));
					ret.Add(MakeOp("3", "line.layout_3.png", GlobalStrings.ChartOperation_TitleAbove_LegendBelow));
					ret.Add(MakeOp("4", "line.layout_4.png", GlobalStrings.ChartOperation_NoTitle_LegendBelow));
					ret.Add(MakeOp("5", "line.layout_5.png", GlobalStrings.ChartOperation_WithGrid));
					ret.Add(MakeOp("6", "line.layout_6.png", GlobalStrings.ChartOperation_TitleAbove_NoLegend));
					ret.Add(MakeOp("7", "line.layout_7.png", GlobalStrings.ChartOperation_NoTitle_LegendRight));
					ret.Add(MakeOp("8", "line.layout_8.png", GlobalStrings.ChartOperation_TitleAbove_LegendBelow_NoGrid));
					ret.Add(MakeOp("9", "line.layout_9.png", GlobalStrings.ChartOperation_TitleAbove_LegendRight_DataLabels));
					ret.Add(MakeOp("10", "line.layout_10.png", GlobalStrings.ChartOperation_Title_Legend_Labels));
					ret.Add(MakeOp("11", "line.layout_11.png", GlobalStrings.ChartOperation_LinesOnly));
					ret.Add(MakeOp("12", "line.layout_12.png", GlobalStrings.ChartOperation_NoTitle_LegendRight_NoLabels));
					break;
				case "pie":
					ret.Add(MakeOp("1", "pie.layout_1.png", GlobalStrings.ChartOperation_TitleAbove_NoLegend));
					ret.Add(MakeOp("2", "pie.layout_2.png", GlobalStrings.ChartOperation_TitleAbove_LegendAbove));
					ret.Add(MakeOp("3", "pie.layout_3.png", GlobalStrings.ChartOperation_NoTitle_LegendBelow));
					ret.Add(MakeOp("4", "pie.layout_4.png", GlobalStrings.ChartOperation_NoTitle_NoLegend));
					ret.Add(MakeOp("5", "pie.layout_5.png", GlobalStrings.ChartOperation_TitleAbove_NoLegend));
					ret.Add(MakeOp("6", "pie.layout_6.png", GlobalStrings.ChartOperation_TitleAbove_LegendRight));
					ret.Add(MakeOp("7", "pie.layout_7.png", GlobalStrings.ChartOperation_NoTitle_LegendRight));
					break;
				case "bar":
					ret.Add(MakeOp("1", "bar.layout_1.png", GlobalStrings.ChartOperation_TitleAbove_LegendRight));
					ret.Add(MakeOp("2", "bar.layout_2.png", GlobalStrings.ChartOperation_TitleAbove_LegendAbove));
					ret.Add(MakeOp("3", "bar.layout_3.png", GlobalStrings.ChartOperation_TitleAbove_LegendBelow));
					ret.Add(MakeOp("4", "bar.layout_4.png", GlobalStrings.ChartOperation_NoTitle_LegendBelow));
					ret.Add(MakeOp("5", "bar.layout_5.png", GlobalStrings.ChartOperation_WithGrid));
					ret.Add(MakeOp("6", "bar.layout_6.png", GlobalStrings.ChartOperation_TitleAbove_NoLegend));
					ret.Add(MakeOp("7", "bar.layout_7.png", GlobalStrings.ChartOperation_NoTitle_LegendRight));
					ret.Add(MakeOp("8", "bar.layout_8.png", GlobalStrings.ChartOperation_TitleAbove_LegendRight));
					ret.Add(MakeOp("9", "bar.layout_9.png", GlobalStrings.ChartOperation_TitleAbove_LegendRight_NoLabels));
					ret.Add(MakeOp("10", "bar.layout_10.png", GlobalStrings.ChartOperation_NoTitle_LegendRight_NoLabels));
					break;
				case "area":
					ret.Add(MakeOp("1", "area.layout_1.png", GlobalStrings.ChartOperation_TitleAbove_LegendRight));
					ret.Add(MakeOp("2", "area.layout_2.png", GlobalStrings.ChartOperation_TitleAbove_LegendAbove));
					ret.Add(MakeOp("3", "area.layout_3.png", GlobalStrings.ChartOperation_TitleAbove_LegendBelow));
					ret.Add(MakeOp("4", "area.layout_4.png", GlobalStrings.ChartOperation_NoTitle_LegendBelow));
					ret.Add(MakeOp("5", "area.layout_5.png", GlobalStrings.ChartOperation_WithGrid));
					ret.Add(MakeOp("6", "area.layout_6.png", GlobalStrings.ChartOperation_TitleAbove_LegendRight_BothLabels));
					ret.Add(MakeOp("7", "area.layout_7.png", GlobalStrings.ChartOperation_TitleAbove_LegendRight_NoLabels));
					ret.Add(MakeOp("8", "area.layout_8.png", GlobalStrings.ChartOperation_NoTitle_LegendRight_NoLabels));
					break;
				// The "xy" command reads images whose names start with "scatter", so here the
				// command and the file prefix differ; for "xy" layout 3 the resource looked up is
				// ElraNo.net.obteren.arrow.charts.images.scatter.layout_3.png.
				case "xy":
					ret.Add(MakeOp("1", "scatter.layout_1.png", GlobalStrings.ChartOperation_TitleAbove_LegendRight));
					ret.Add(MakeOp("2", "scatter.layout_2.png", GlobalStrings.ChartOperation_TitleAbove_LegendAbove));
					ret.Add(MakeOp("3", "scatter.layout_3.png", GlobalStrings.ChartOperation_TitleAbove_LegendBelow));
					ret.Add(MakeOp("4", "scatter.layout_4.png", GlobalStrings.ChartOperation_NoTitle));
					ret.Add(MakeOp("5", "scatter.layout_5.png", GlobalStrings.ChartOperation_NoLegend));
					ret.Add(MakeOp("6", "scatter.layout_6.png", GlobalStrings.ChartOperation_NoTitle_LegendRight));
					ret.Add(MakeOp("7", "scatter.layout_7.png", GlobalStrings.ChartOperation_TitleAbove_NoLegend));
					ret.Add(MakeOp("8", "scatter.layout_8.png", GlobalStrings.ChartOperation_TitleAbove_NoLegend));
					ret.Add(MakeOp("9", "scatter.layout_9.png", GlobalStrings.ChartOperation_TitleAbove_NoLegend));
					ret.Add(MakeOp("10", "scatter.layout_10.png", GlobalStrings.ChartOperation_TitleAbove_NoLegend));
					ret.Add(MakeOp("11", "scatter.layout_11.png", GlobalStrings.ChartOperation_TitleAbove_NoLegend));
					break;
				case "stock":
					ret.Add(MakeOp("1", "stock.layout_1.png", GlobalStrings.ChartOperation_TitleAbove_LegendRight));
					ret.Add(MakeOp("2", "stock.layout_2.png", GlobalStrings.ChartOperation_TitleAbove_LegendAbove));
					ret.Add(MakeOp("3", "stock.layout_3.png", GlobalStrings.ChartOperation_TitleAbove_LegendBelow));
					ret.Add(MakeOp("4", "stock.layout_4.png", GlobalStrings.ChartOperation_WithGrid));
					ret.Add(MakeOp("5", "stock.layout_5.png", GlobalStrings.ChartOperation_NoTitle));
					ret.Add(MakeOp("6", "stock.layout_6.png", GlobalStrings.ChartOperation_NoLegend));
					ret.Add(MakeOp("7", "stock.layout_7.png", GlobalStrings.ChartOperation_NoTitle_LegendRight));
					break;
				case "surface":
					ret.Add(MakeOp("1", "surface.layout_1.png", GlobalStrings.ChartOperation_TitleAbove_LegendRight));
					ret.Add(MakeOp("2", "surface.layout_2.png", GlobalStrings.ChartOperation_TitleAbove_LegendAbove));
					ret.Add(MakeOp("3", "surface.layout_3.png", GlobalStrings.ChartOperation_TitleAbove_LegendBelow));
					ret.Add(MakeOp("4", "surface.layout_4.png", GlobalStrings.ChartOperation_NoTitle));
					ret.Add(MakeOp("5", "surface.layout_5.png", GlobalStrings.ChartOperation_NoLegend));
					break;
				case "doughnut":
					ret.Add(MakeOp("1", "doughnut.layout_1.png", GlobalStrings.ChartOperation_TitleAbove_NoLegend));
					ret.Add(MakeOp("2", "doughnut.layout_2.png", GlobalStrings.ChartOperation_TitleAbove_LegendAbove));
					ret.Add(MakeOp("3", "doughnut.layout_3.png", GlobalStrings.ChartOperation_NoTitle_LegendBelow));
					ret.Add(MakeOp("4", "doughnut.layout_4.png", GlobalStrings.ChartOperation_NoTitle_NoLegend));
					ret.Add(MakeOp("5", "doughnut.layout_5.png", GlobalStrings.ChartOperation_TitleAbove_NoLegend));
					ret.Add(MakeOp("6", "doughnut.layout_6.png", GlobalStrings.ChartOperation_TitleAbove_LegendRight));
					ret.Add(MakeOp("7", "doughnut.layout_7.png", GlobalStrings.ChartOperation_NoTitle_LegendRight));
					break;
				case "bubble":
					ret.Add(MakeOp("1", "bubble.layout_1.png", GlobalStrings.ChartOperation_TitleAbove_LegendRight));
					ret.Add(MakeOp("2", "bubble.layout_2.png", GlobalStrings.ChartOperation_TitleAbove_LegendAbove));
					ret.Add(MakeOp("3", "bubble.layout_3.png", GlobalStrings.ChartOperation_TitleAbove_LegendBelow));
					ret.Add(MakeOp("4", "bubble.layout_4.png", GlobalStrings.ChartOperation_NoTitle));
					ret.Add(MakeOp("5", "bubble.layout_5.png", GlobalStrings.ChartOperation_NoLegend));
					ret.Add(MakeOp("6", "bubble.layout_6.png", GlobalStrings.ChartOperation_NoTitle_LegendRight));
					ret.Add(MakeOp("7", "bubble.layout_7.png", GlobalStrings.ChartOperation_TitleAbove_NoLegend));
					ret.Add(MakeOp("8", "bubble.layout_8.png", GlobalStrings.ChartOperation_TitleAbove_NoLegend));
					ret.Add(MakeOp("9", "bubble.layout_9.png", GlobalStrings.ChartOperation_TitleAbove_NoLegend));
					ret.Add(MakeOp("10", "bubble.layout_10.png", GlobalStrings.ChartOperation_TitleAbove_NoLegend));
					ret.Add(MakeOp("11", "bubble.layout_11.png", GlobalStrings.ChartOperation_TitleAbove_NoLegend));
					break;
				case "radar":
					ret.Add(MakeOp("1", "radar.layout_1.png", GlobalStrings.ChartOperation_TitleAbove_LegendRight));
					ret.Add(MakeOp("2", "radar.layout_2.png", GlobalStrings.ChartOperation_TitleAbove_LegendAbove));
					ret.Add(MakeOp("3", "radar.layout_3.png", GlobalStrings.ChartOperation_TitleAbove_LegendBelow));
					ret.Add(MakeOp("4", "radar.layout_4.png", GlobalStrings.ChartOperation_NoTitle));
					break;
				// Any other command, including null, reaches the Trap.trap call; if that call
				// returns, the caller receives an empty list.
				default:
					Kailua.net.obteren.utils.Trap.trap();
					break;
			}

			return ret;
		}

		/// <summary>
		/// Prefixes the file name with the namespace path of the images folder to form the
		/// embedded-resource name, so "pie.layout_2.png" becomes
		/// "ElraNo.net.obteren.arrow.charts.images.pie.layout_2.png". A missing resource yields an
		/// operation whose Thumbnail is null, not an exception.
		/// </summary>
		private static ChartOperation MakeOp(String cmd, String filename, String tooltip)
		{
			var thumbnail = GetButtonBitmap("ElraNo.net.obteren.arrow.charts.images." + filename);
			return new ChartOperation(cmd, thumbnail, tooltip);
		}

		/// <summary>
		/// Looks up the manifest resource by its full name in the assembly that defines
		/// ChartOperation; GetManifestResourceStream returns null for an unknown name, and that is
		/// passed on as a null bitmap.
		/// </summary>
		private static Bitmap GetButtonBitmap(String filename)
		{
			using (var f = typeof(ChartOperation).Assembly.GetManifestResourceStream(filename))
			{
				if (f == null) return null;
				// A Bitmap created from a stream needs that stream to stay open for its whole
				// life, so the stream-backed bitmap is copied into a new Bitmap, and both the
				// original and the stream are disposed before the copy is returned.
				using (Bitmap b = new Bitmap(f))
					return new Bitmap(b);
			}
		}
	}
}
