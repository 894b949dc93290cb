/*
 * Groups string constants for the analysis toasts and the running-analysis notice. The
 * friendly-name constants hold shorter identifiers, while the Toast_ and Analytics_ constants hold
 * values identical to their own names.
 */
namespace Torritix.Optimizer.Plugin.Analytics
{
    internal class ToasterConstants
    {
        /// <summary>
        /// Each completion and progress entry comes as a workload and system pair. The stop button
        /// and the running description are the only entries without a pair.
        /// </summary>
        internal const string AnalysisWorkloadCompleteToastFriendlyName = "AnalysisWorkloadComplete";
        internal const string SystemAnalysisCompleteToastFriendlyName = "SystemAnalysisComplete";
        internal const string AnalysisWorkloadProgressingToastFriendlyName = "AnalysisWorkloadProgressing";
        internal const string SystemAnalysisProgressingToastFriendlyName = "SystemAnalysisProgressing";
        internal const string Toast_AnalysisWorkloadComplete_Title = "Toast_AnalysisWorkloadComplete_Title";
        internal const string Toast_AnalysisWorkloadComplete_Button = "Toast_AnalysisWorkloadComplete_Button";
        internal const string Toast_AnalysisSystemComplete_Title = "Toast_AnalysisSystemComplete_Title";
        internal const string Toast_AnalysisSystemComplete_Button = "Toast_AnalysisSystemComplete_Button";
        internal const string Analytics_RunningWorkloadAnalysisReport = "Analytics_RunningWorkloadAnalysisReport";
        internal const string Analytics_RunningSystemAnalysisReport = "Analytics_RunningSystemAnalysisReport";
        internal const string Analytics_StopReport_Button = "Analytics_StopReport_Button";
        internal const string Analytics_Running_Description = "Analytics_Running_Description";
    }
}
