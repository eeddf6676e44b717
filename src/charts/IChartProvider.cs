/*
 * Contract for a chart library plugin, exposing its chart engine and the chart type commands it
 * offers.
 */
using net.obteren.chart;
using net.obteren.tags;

namespace ElraNo.net.obteren.arrow.charts
{
	/// <summary>
	/// Common interface for chart library plugins
	/// </summary>
	public interface IChartProvider
	{
		global::net.obteren.chart.ChartProvider ChartEngine { get; }

		ChartTypeCmd[] ChartCommands { get; }

		/// <summary>
		/// The three lookups below take the same command and subcommand pair to pick their results.
		/// </summary>
		ChartOperation[] GetChartLayouts( string command, string subCommand );
		ChartOperation[] GetChartStyles( string command, string subCommand );
		SupportedChartProperties GetSupportedChartProps( string command, string subCommand );
	}
}
