namespace Torritix.Optimizer.Plugin.LorveVan
{
    /// <summary>
    /// Button actions of the survey toasts. The pNPS feedback is not the default value, which a
    /// click on the toast body leaves after a failed parse.
    /// </summary>
    public enum CommercialSurveyToastAction
    {
        CommercialSurveyGiveFeedback,
        PNPSCommercialSurveyGiveFeedback
    }
}
