using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract.Analytics;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Xunit;

namespace Torritix.Optimizer.Plugin.Analytics.Tests
{
    /// <summary>
    /// Calls the Analytics plugin through the service's command router; it collects through the
    /// DtpAdapter plugin from this machine's figures.
    /// </summary>
    public sealed class AnalyticsTests : IClassFixture<AnalyticsService>
    {
        private readonly AnalyticsService _Service;

        public AnalyticsTests(AnalyticsService service)
        {
            _Service = service;
        }

        private IToast Toast => _Service.CommandRouter.Get<IToast>();

        /// <summary>
        /// The analytics, once the data provider reports Ready.
        /// </summary>
        private IAnalytics ReadyAnalytics()
        {
            var analytics = _Service.CommandRouter.Get<IAnalytics>();
            AnalyticsService.WaitUntil(() => analytics.GetDataProviderStatus() == DataProviderStatus.Ready);
            Assert.Equal(DataProviderStatus.Ready, analytics.GetDataProviderStatus());
            return analytics;
        }

        [Fact]
        public void WorkloadAnalysisRunsUntilStoppedAndReportsTheCollectedLoad()
        {
            var analytics = ReadyAnalytics();
            var started = DateTime.Now;
            analytics.StartWorkloadAnalysis(1);

            Assert.True(analytics.IsWorkloadAnalysisRunning());
            var info = analytics.GetWorkloadAnalysisInfo();
            Assert.Equal(1u, info.Duration);
            Assert.InRange(info.StartTime, started, DateTime.Now);
            Assert.Equal(DateTime.MaxValue, info.EndTime);
            Assert.Contains(Toast.GetList(), toast => toast.FriendlyName == "AnalysisWorkloadProgressing" && toast.ProgressBar.Value == 0);

            Thread.Sleep(2000);
            analytics.StopWorkloadAnalysis();
            AnalyticsService.WaitUntil(() => !analytics.IsWorkloadAnalysisRunning());
            Assert.False(analytics.IsWorkloadAnalysisRunning());
            Assert.InRange(analytics.GetWorkloadAnalysisInfo().EndTime, started, DateTime.Now);
            var toasts = Toast.GetList().Select(toast => toast.FriendlyName).ToList();
            Assert.Contains("AnalysisWorkloadComplete", toasts);
            Assert.DoesNotContain("AnalysisWorkloadProgressing", toasts);

            // The report is written in the background when first asked for.
            var path = analytics.GetWorkloadReport();
            AnalyticsService.WaitUntil(() => File.Exists(path) && !analytics.IsWorkloadAnalysisRunning());
            var cpu = XElement.Load(path).Elements("Workload").Single(workload => string.Equals((string)workload.Attribute("Type"), "Cpu", StringComparison.OrdinalIgnoreCase));
            Assert.NotEmpty(cpu.Elements("Series").First().Elements("Point"));

            Plugin<Analytics>.Instance.ResetWorkloadSettings();
            Assert.Equal(DateTime.MinValue, analytics.GetWorkloadAnalysisInfo().StartTime);
        }

        [Fact]
        public void SystemAnalysisStoppedFromItsToastWritesTheReportSoFar()
        {
            var analytics = ReadyAnalytics();
            analytics.StartSystemAnalysis(1, 2);

            Assert.True(analytics.IsSystemAnalysisRunning());
            var info = analytics.GetSystemAnalysisInfo();
            Assert.Equal(new[] { 1u, 2u, 0u }, new[] { info.ReportFrequency, info.ReportCount, info.GeneratedReportCount });
            var progress = Toast.GetList().Single(toast => toast.FriendlyName == "SystemAnalysisProgressing");

            Thread.Sleep(2000);
            Assert.True(Toast.ActionTriggered(new ActionInfo { ContractName = "IAnalytics", ToastId = progress.Id, Action = progress.Buttons.Single().Arguments }));
            AnalyticsService.WaitUntil(() => !analytics.IsSystemAnalysisRunning());

            var report = analytics.GetSystemReports().Single();
            Assert.True(double.Parse(XElement.Load(report.FilePath).Element("System_RAM_GB").Value) > 0);
            info = analytics.GetSystemAnalysisInfo();
            Assert.Equal(new[] { 1u, 1u }, new[] { info.ReportCount, info.GeneratedReportCount });
            Assert.Contains(Toast.GetList(), toast => toast.FriendlyName == "SystemAnalysisComplete");

            Plugin<Analytics>.Instance.ResetSystemSettings();
            info = analytics.GetSystemAnalysisInfo();
            Assert.Equal(new[] { 0u, 0u }, new[] { info.ReportCount, info.GeneratedReportCount });
            Assert.Equal(DateTime.MinValue, info.StartTime);
        }

        [Fact]
        public void BatterySessionsCountTheSampledTimeOnly()
        {
            // Power-source samples a second apart for three seconds: the hours of the range before
            // them (the machine was up, but nothing was sampled) are not counted.
            var dtp = _Service.CommandRouter.Get<IDtpAdapter>();
            var battery = new List<Type> { typeof(BatterySessionAnalysis) };
            var from = DateTimeOffset.Now.AddHours(-10);
            Assert.True(dtp.RequestPeriodicCollectionsForAnalytics(Guid.NewGuid(), battery, TimeSpan.FromSeconds(3), 1));
            Thread.Sleep(4000);

            var hours = (BatterySessionAnalysis)dtp.RetrieveAnalytics(typeof(BatterySessionAnalysis), from, DateTimeOffset.Now).Single().Value;
            Assert.InRange(hours.HoursOn.Value, 0, 0.01);
        }
    }
}
