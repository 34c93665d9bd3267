/*
 * Carries the settings for joining a Wi-Fi network and reaching a server, with optional static IP
 * addressing; it holds data only and has no logic.
 */
using System.ComponentModel;

namespace ZalnoRex.Models.Network
{
    public class NetworkConfiguration
    {
        public string wifiSsid { get; set; }

        public string serverUrl { get; set; }

        /// <summary>
        /// DefaultValue is only metadata for serializers and designers; it does not assign the
        /// property, so an unset string stays null.
        /// </summary>
        [DefaultValue("")]
        public string wifiType { get; set; }

        [DefaultValue("")]
        public string wifiPassword { get; set; }

        [DefaultValue("")]
        public string wifiUsername { get; set; }

        [DefaultValue("")]
        public string wifiEap { get; set; }

        [DefaultValue("")]
        public string wifiPhase2Auth { get; set; }

        [DefaultValue((string)null)]
        public bool isNetworkIpStatic { get; set; }

        [DefaultValue("")]
        public string networkIpAddress { get; set; }

        [DefaultValue("")]
        public string networkIpMask { get; set; }

        [DefaultValue("")]
        public string networkIpGateway { get; set; }

        [DefaultValue("")]
        public string networkIpDns { get; set; }
    }
}
