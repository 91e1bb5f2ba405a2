/*
 * Stand-in for the configuration of the maker's common social library
 * (EPiServer.Social.Common.Rest.Configuration), which no registry serves here. It reads this
 * section of the application's config file:
 *
 *   <configSections>
 *     <section name="episerver.social" type="EPiServer.Social.Common.Rest.Configuration.SocialConfiguration, EPiServer.Social.Common" />
 *   </configSections>
 *   <episerver.social>
 *     <authentication applicationId="..." secret="..." />
 *     <endpoints><add name="Ratings" value="http://127.0.0.1:5080/" /></endpoints>
 *     <settings timeout="30" />
 *   </episerver.social>
 */
using System.Configuration;

namespace EPiServer.Social.Common.Rest.Configuration
{
    public class SocialConfiguration : ConfigurationSection
    {
        public const string SectionName = "episerver.social";

        /// <summary>
        /// Reads the section; a missing or invalid one raises ConfigurationErrorsException.
        /// </summary>
        public static SocialConfiguration Load()
        {
            var section = ConfigurationManager.GetSection(SectionName) as SocialConfiguration;
            if (section == null)
            {
                throw new ConfigurationErrorsException(string.Format("The configuration section '{0}' is missing.", SectionName));
            }

            return section;
        }

        [ConfigurationProperty("authentication", IsRequired = true)]
        public AuthenticationElement Authentication
        {
            get { return (AuthenticationElement)this["authentication"]; }
        }

        [ConfigurationProperty("settings")]
        public SettingsElement Settings
        {
            get { return (SettingsElement)this["settings"]; }
        }

        [ConfigurationProperty("endpoints", IsRequired = true)]
        [ConfigurationCollection(typeof(EndpointElement))]
        public EndpointElementCollection Endpoints
        {
            get { return (EndpointElementCollection)this["endpoints"]; }
        }

        public EndpointElement GetEndpoint(string name)
        {
            var endpoint = (EndpointElement)this.Endpoints.Get(name);
            if (endpoint == null)
            {
                throw new ConfigurationErrorsException(string.Format("No endpoint named '{0}' is configured.", name));
            }

            return endpoint;
        }
    }

    public class AuthenticationElement : ConfigurationElement
    {
        [ConfigurationProperty("applicationId", IsRequired = true)]
        public string ApplicationId
        {
            get { return (string)this["applicationId"]; }
        }

        [ConfigurationProperty("secret", IsRequired = true)]
        public string Secret
        {
            get { return (string)this["secret"]; }
        }
    }

    public class SettingsElement : ConfigurationElement
    {
        /// <summary>
        /// Seconds to wait for the service's answer.
        /// </summary>
        [ConfigurationProperty("timeout", DefaultValue = 30)]
        public int Timeout
        {
            get { return (int)this["timeout"]; }
        }
    }

    public class EndpointElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)this["name"]; }
        }

        [ConfigurationProperty("value", IsRequired = true)]
        public string Value
        {
            get { return (string)this["value"]; }
        }
    }

    public class EndpointElementCollection : ConfigurationElementCollection
    {
        internal ConfigurationElement Get(string name)
        {
            return this.BaseGet(name);
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new EndpointElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((EndpointElement)element).Name;
        }
    }
}
