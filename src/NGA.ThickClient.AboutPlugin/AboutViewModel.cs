/*
 * Backs the About page with change-notifying texts taken from resources and two commands for the
 * view to bind to. The constructor reads product details once from IProductInfoService. The OK
 * command asks the console for the home page. The link command maps a resource-name parameter to a
 * URL and hands that URL to the operating system shell.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Microsoft;
using System.Diagnostics;
using System.Windows.Input;
using NGA.Resources;

namespace NGA.ThickClient.AboutPlugin
{
    public interface IAboutViewModel
    {
        string CopyrightText { get; set; }
        IProductInfo ProductInfo { get; }
        string MainText { get; set; }
        string LicenseAgreementText { get; set; }
        string PrivacyNoticeText { get; set; }
        string OkText { get; set; }
        ICommand OkCommand { get; set; }
        ICommand LinkCommand { get; set; }
    }

    public class AboutViewModel : ObservableObject, IAboutViewModel
    {
        /// <summary>
        /// Strings the view must pass as LinkCommand's parameter to reach the licence and privacy
        /// pages; they are matched exactly, case included.
        /// </summary>
        private const string LicenseAgreementReName = "Url_LicenseAgreement";
        private const string PrivacyNoticeReName = "Url_PrivacyNotice";

        private readonly IConsole _console;
        private readonly ILog _log;

        /// <summary>
        /// Texts are read from resources when the instance is created, so they follow the UI
        /// culture in effect when the singleton is first resolved and stay fixed unless a setter is
        /// called.
        /// </summary>
        private string _copyrightText = Resources.Resources.CopyRight_Text;
        private string _mainText = string.Format(Resources.Resources.AboutView_Main_Text, "MyTorritix");
        private string _licenseAgreementText = string.Format(Resources.Resources.AboutView_LicenseAgreement_Text, "MyTorritix");
        private string _privacyNoticeText = string.Format(Resources.Resources.AboutView_PrivacyNotice_Text, "MyTorritix");
        private string _okText = Resources.Resources.Ok_Button;
        private ICommand _okCommand;
        private ICommand _linkCommand;

        /// <summary>
        /// Assigned once in the constructor and never raised as changed, so views see the instance
        /// that GetProductInfo filled.
        /// </summary>
        public IProductInfo ProductInfo { get; }

        public string CopyrightText
        {
            get => this._copyrightText;
            set => this.SetProperty(ref this._copyrightText, value);
        }

        public string MainText
        {
            get => this._mainText;
            set => this.SetProperty(ref this._mainText, value);
        }

        public string LicenseAgreementText
        {
            get => this._licenseAgreementText;
            set => this.SetProperty(ref this._licenseAgreementText, value);
        }

        public string PrivacyNoticeText
        {
            get => this._privacyNoticeText;
            set => this.SetProperty(ref this._privacyNoticeText, value);
        }

        public string OkText
        {
            get => this._okText;
            set => this.SetProperty(ref this._okText, value);
        }

        public ICommand LinkCommand
        {
            get => this._linkCommand;
            set => this.SetProperty(ref this._linkCommand, value);
        }

        public ICommand OkCommand
        {
            get => this._okCommand;
            set => this.SetProperty(ref this._okCommand, value);
        }

        public AboutViewModel(IConsole console, ILog log, IProductInfoService productInfoService)
        {
            Requires.NotNull(console, "console");
            Requires.NotNull(log, "log");
            Requires.NotNull(productInfoService, "productInfoService");

            this._console = console;
            this._log = log;
            // Runs once per view-model instance; because the view model is registered as a
            // singleton, this fixes the product details for the session.
            this.ProductInfo = productInfoService.GetProductInfo();

            // The generic relay command passes the binding's CommandParameter as the resource
            // name; for example "Url_PrivacyNotice" selects the privacy notice address, while
            // "Url_Other" keeps Url_Torritix.
            this.LinkCommand = new RelayCommand<string>(this.OpenUrl);
            this.OkCommand = new RelayCommand(this.OnOkCommand);
        }

        private void OnOkCommand()
        {
            this._log.Info("Navigating back to home page");
            this._console.ShowHomePage();
        }

        /// <summary>
        /// Any parameter that is null or unmatched opens the general Url_Torritix address instead.
        /// </summary>
        private void OpenUrl(string urlResourceName)
        {
            var url = Resources.Resources.Url_Torritix;
            switch (urlResourceName)
            {
                case LicenseAgreementReName:
                    url = Resources.Resources.AboutView_Url_LicenseAgreement;
                    break;
                case PrivacyNoticeReName:
                    url = Resources.Resources.AboutView_Url_PrivacyNotice;
                    break;
            }

            var processInfo = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };
            Process.Start(processInfo);
        }
    }
}
