/*
 * Creates one shared chart engine and one IChartProvider wrapping it when the class is first used,
 * and exposes both through read-only properties.
 */
using log4net;

namespace ElraNo.net.obteren.arrow.charts
{
    public static class ChartProviderFactory
    {
        private static readonly ILog log;
        private static readonly global::net.obteren.chart.ChartProvider engine;
        private static readonly IChartProvider provider;

        static ChartProviderFactory()
        {
            log = LogManager.GetLogger(typeof(ChartProviderFactory));
            engine = global::net.obteren.xmlreport.ProcessReport.getChartProvider();
            // A null engine is only logged; the provider is still built around it, so Engine can
            // be null while ChartProvider is not.
            if (engine == null)
            {
                log.Warn("ChartProvider is not loaded. Check for mismatched assembly versions.");
            }
            provider = new MSDotNetProvider(engine);
        }

        public static global::net.obteren.chart.ChartProvider Engine
        {
            get
            {
                return engine;
            }
        }

        public static IChartProvider ChartProvider
        {
            get
            {
                return provider;
            }
        }
    }
}
