/*
 * Carries one Wi-Fi link inspection result: adapter and network strings, raw and normalized AP
 * scores, test and link TX/RX rates as doubles, two class strings, and an error code with message.
 * Every property stays settable after construction.
 */
namespace NetworkPlugin.External
{
    using Torritix.Obviria.Logger;

    public class InspectWifiLinkResult
    {
        /// <summary>
        /// Arguments map one-to-one, in order, to the eleven properties; score and scoreNormalized
        /// are both int, so swapping them at a call site still compiles but fills APScore and
        /// APScoreNormalized the wrong way round.
        /// </summary>
        public InspectWifiLinkResult(string adapterDesc, string net, int score, int scoreNormalized, double testmbps, double linktxmbps, double linkrxmbps, string apclass, string adapterclass, int code, string msg)
        {
            AdapterDescription = adapterDesc;
            Network = net;
            APScore = score;
            APScoreNormalized = scoreNormalized;
            Testmbps = testmbps;
            LinkTXmbps = linktxmbps;
            LinkRXmbps = linkrxmbps;
            APClass = apclass;
            AdapterClass = adapterclass;
            ErrorCode = code;
            ErrorMessage = msg;
        }

        public string AdapterDescription { get; set; }
        public string Network { get; set; }
        public int APScore { get; set; }
        public int APScoreNormalized { get; set; }
        public double Testmbps { get; set; }
        public double LinkTXmbps { get; set; }
        public double LinkRXmbps { get; set; }
        public string APClass { get; set; }
        public string AdapterClass { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
