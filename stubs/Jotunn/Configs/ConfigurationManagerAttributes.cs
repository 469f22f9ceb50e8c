// Stands in for Jotunn.Configs.ConfigurationManagerAttributes: the tags a bound config entry carries.
namespace Jotunn.Configs
{
    public class ConfigurationManagerAttributes
    {
        /// <summary>Only admins may change the entry; the server sends its value to everyone.</summary>
        public bool IsAdminOnly;
        /// <summary>Place in its section, highest first.</summary>
        public int Order;
    }
}
