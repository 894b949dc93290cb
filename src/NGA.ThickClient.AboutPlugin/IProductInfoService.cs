/*
 * Defines the product details shown on the About page and the service contract that supplies them;
 * ProductInfo stores each value with change notification so bound labels refresh when
 * GetProductInfo overwrites them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;

namespace NGA.ThickClient.AboutPlugin
{
    public interface IProductInfoService
    {
        IProductInfo GetProductInfo();
    }

    public interface IProductInfo
    {
        string ProductName { get; set; }
        string Copyright { get; set; }
        string BuildVersion { get; set; }
        string BuildDate { get; set; }
        string Version { get; set; }
    }

    public class ProductInfo : ObservableObject, IProductInfo
    {
        /// <summary>
        /// Fields start empty rather than null so bindings show blank text before GetProductInfo
        /// fills them.
        /// </summary>
        private string _buildDate = string.Empty;
        private string _buildVersion = string.Empty;
        private string _copyright = string.Empty;
        private string _productName = string.Empty;
        private string _version = string.Empty;

        /// <summary>
        /// DisplayName gives each property a human-readable label for any component-model consumer
        /// that reads it, separate from the property name.
        /// </summary>
        [DisplayName("Product Name")]
        public string ProductName
        {
            get => this._productName;
            set => this.SetProperty(ref this._productName, value);
        }

        [DisplayName("Build Date")]
        public string BuildDate
        {
            get => this._buildDate;
            set => this.SetProperty(ref this._buildDate, value);
        }

        [DisplayName("Build Version")]
        public string BuildVersion
        {
            get => this._buildVersion;
            set => this.SetProperty(ref this._buildVersion, value);
        }

        [DisplayName("Copyright")]
        public string Copyright
        {
            get => this._copyright;
            set => this.SetProperty(ref this._copyright, value);
        }

        [DisplayName("Version")]
        public string Version
        {
            get => this._version;
            set => this.SetProperty(ref this._version, value);
        }
    }
}
