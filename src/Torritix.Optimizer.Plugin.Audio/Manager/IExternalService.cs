/*
 * Declares a contract for calling an external service and reading or writing its named settings.
 */
using Torritix.Enterprise.Client.Framework.Contract;

namespace Torritix.Optimizer.Plugin.Audio.Manager
{
    public interface IExternalService
    {
        bool SampleMethodInvokeISVFunctionality(bool sampleFlag);

        T GetSettingValue<T>(string propertyName);

        /// <summary>
        /// Takes the name as object rather than string, and reports the outcome as a Result.
        /// </summary>
        Result SetSettingValue(object propertyName, object propertyValue);
    }
}
