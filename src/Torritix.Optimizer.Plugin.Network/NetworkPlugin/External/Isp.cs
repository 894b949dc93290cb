/*
 * Holds one gateway record: MAC address, network name, ID, connection flag, IPv4 and IPv6 strings,
 * up and down bandwidth and a last-connected time. All nine values are set once by the constructor
 * and exposed through get-only properties, so a record cannot change after it is built.
 */
namespace NetworkPlugin.External
{
    using System.Linq.Expressions;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Stores the gateway information
    /// </summary>
    internal class Isp
    {
        /// <summary>
        /// The fields are not readonly, but only the constructor writes them in this class.
        /// </summary>
        string _strGatewayMACAddress;
        string _strNetworkName;
        int _iGatewayID;
        bool _bCurrentlyConnected;
        string _strIPV4Address;
        string _strIPV6Address;
        long _lBandwidthUp;
        long _lBandwidthDown;
        long _lTimeLastConnected;

        /// <summary>
        /// Constructor
        /// </summary>
        public Isp(string macstr, string name, int id, bool connected, string ipv4, string ipv6, long bwup, long bwdown, long lasttimeconnected)
        {
            _strGatewayMACAddress = macstr;
            _strNetworkName = name;
            _iGatewayID = id;
            _bCurrentlyConnected = connected;
            _strIPV4Address = ipv4;
            _strIPV6Address = ipv6;
            _lBandwidthUp = bwup;
            _lBandwidthDown = bwdown;
            _lTimeLastConnected = lasttimeconnected;
        }

        /// <summary>
        /// Getters for all the stored properties.
        /// </summary>
        public string strGatewayMACAddress
        {
            get { return _strGatewayMACAddress; }
        }
        public string strNetworkName
        {
            get { return _strNetworkName; }
        }
        public int iGatewayID
        {
            get { return _iGatewayID; }
        }
        public bool bCurrentlyConnected
        {
            get { return _bCurrentlyConnected; }
        }
        public string strIPV4Address
        {
            get { return _strIPV4Address; }
        }
        public string strIPV6Address
        {
            get { return _strIPV6Address; }
        }
        public long lBandwidthUp
        {
            get { return _lBandwidthUp; }
        }
        public long lBandwidthDown
        {
            get { return _lBandwidthDown; }
        }
        public long lTimeLastConnected
        {
            get { return _lTimeLastConnected; }
        }
    }
}
