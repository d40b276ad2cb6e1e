/*
 * Holds the income register service endpoints that IRWebServices posts to, and the production flag
 * sent in status requests.
 */
namespace LpIRLib
{
    internal static class Constants
    {
        public const string echoURL = "https://ws.tulorekisteri.fi/20170526/EchoService.svc";
        public const string wageReportURL = "https://ws.tulorekisteri.fi/20170526/WageReportService.svc";
        public const string summaryReportURL = "https://ws.tulorekisteri.fi/20170526/PayerSummaryReportService.svc";
        public const string benefitReportURL = "https://ws.tulorekisteri.fi/20170526/BenefitReportService.svc";
        public const string statusServiceURL = "https://ws.tulorekisteri.fi/20170526/StatusService.svc";

        /// <summary>
        /// QueryStatus writes this into the ProductionEnvironment element as lowercase true;
        /// SendStatusTest passes its own flag instead.
        /// </summary>
        public const bool productionEnvironment = true;
    }
}
