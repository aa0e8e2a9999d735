/*
 * Holds activation, proxy and Java settings that are read once from an XML file and shared through
 * a lazily created single instance. The constructor runs on the first read of Instance and loads
 * the file at the current path if it exists. When the file is absent, every string property stays
 * null and ConfigurationFound stays false. Any path change has to come before that first read.
 */
using System;
using System.IO;
using System.Xml;

namespace TeltaRex.Internal.Configuration
{
    class RalvevexConfiguration
    {
        /// <summary>
        /// The instance is created on the first read of Instance and then reused, so the file is
        /// read at most once.
        /// </summary>
        private static RalvevexConfiguration _instance = null;
        /// <summary>
        /// This is a relative path, which File.Exists resolves against the process's current
        /// directory.
        /// </summary>
        private static string _xmlConfigPath = "ralvevex.xml";

        public String Email { get; set; }
        public String LicenseKey { get; set; }
        public String ProxyHost { get; set; }
        public String ProxyUsername { get; set; }
        public String ProxyPassword { get; set; }
        public String ProxyDomain { get; set; }
        public String JavaHome { get; set; }
        public String LicenseDirectory { get; set; }
        public bool ConfigurationFound { get; set; }

        public static RalvevexConfiguration Instance
        {
            get {
                if (RalvevexConfiguration._instance == null) {
                    RalvevexConfiguration._instance = new RalvevexConfiguration();
                }
                return RalvevexConfiguration._instance;
            }
        }

        /// <summary>
        /// This only has an effect before the first read of Instance, because the path is read only
        /// in the constructor.
        /// </summary>
        public static void SetXmlConfigPath(String path) {
            RalvevexConfiguration._xmlConfigPath = path;
        }


        private RalvevexConfiguration()
        {
            // A missing file is not an error here, and callers can tell whether it was found from
            // ConfigurationFound.
            if (File.Exists(RalvevexConfiguration._xmlConfigPath)) {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(RalvevexConfiguration._xmlConfigPath);
                // Email, license key and javahome are required nodes, because calling InnerText on
                // a missing node throws NullReferenceException and no instance is stored.
                this.Email = xmlDocument.SelectSingleNode("/ralvevex/activation/email").InnerText;
                this.LicenseKey = xmlDocument.SelectSingleNode("/ralvevex/activation/licensekey").InnerText;
                // The proxy entries and licenseDirectory are optional, and a missing node gives
                // null through getValueIfExists.
                this.ProxyHost = getValueIfExists(xmlDocument.SelectSingleNode("/ralvevex/activation/proxy/host"));
                this.ProxyUsername = getValueIfExists(xmlDocument.SelectSingleNode("/ralvevex/activation/proxy/username"));
                this.ProxyPassword = getValueIfExists(xmlDocument.SelectSingleNode("/ralvevex/activation/proxy/password"));
                this.ProxyDomain = getValueIfExists(xmlDocument.SelectSingleNode("/ralvevex/activation/proxy/domain"));
                this.JavaHome = xmlDocument.SelectSingleNode("/ralvevex/settings/javahome").InnerText;
                this.LicenseDirectory = getValueIfExists(xmlDocument.SelectSingleNode("/ralvevex/settings/licenseDirectory"));
                // This is set only after every required node has been read successfully.
                this.ConfigurationFound = true;
            }
        }

        private string getValueIfExists(XmlNode node)
        {
            if (node != null)
            {
                return node.InnerText;
            }
            return null;
        }
    }
}
