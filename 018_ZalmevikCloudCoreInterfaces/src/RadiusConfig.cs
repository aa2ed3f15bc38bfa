using System.Collections.Generic;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Field names, defaults and log-safe dumping for RADIUS configuration entities.
    /// </summary>
    public static class RadiusConfig
    {
        public const string SERVICE_NAME = "RadiusService";
        public const string EXT_RADIUS_SERVICE_NAME = "ExternalRadiusService";
        /// <summary>
        /// Standard RADIUS authentication port, used when no port is configured.
        /// </summary>
        public const int DEFAULT_PORT = 1812;
        /// <summary>
        /// One second wait for a reply before a receive is treated as timed out.
        /// </summary>
        public const int DEFAULT_RECVTIMEOUT_MILLISECONDS = 1000;
        public const int DEFAULT_NUM_WORKERS = 2;

        /// <summary>
        /// Keys used to read and write values on a config DataEntity; renaming a member changes the
        /// key it looks up.
        /// </summary>
        public enum Fields {
            Enabled,
            Port,  //for agent radius service listening port, not related to AAPService radius config
            ReceiveTimeout,  //for agent radius service, not related to aap service radius config
            Clients,
            NumWorkers,
            ClientName,
            ClientDescription,
            ClientAddress,
            ClientSecret,
            ClientCulture,
            ClientAllowNewLinesInPrompts,
            ClientOobMechHandling,  //for how to handle OOB(Out-of-band) mechanisms, such as SmartPhone Verification. This is applicable when RADIUS host is specified, in case of Zalmevik DMC Proxy RADIUS, it is just ignored.
            ClientOobTimeout,  //OOB timeout in milliseconds
            Servers,
            HostSecretOverrideEnabled,
            HostSecretOverride,
            HostExternalRadiusEnabled
        }

        /// <summary>
        /// Chooses how an out-of-band second factor is answered for a client, as described for
        /// ClientOobMechHandling.
        /// </summary>
        public enum OobMechHandlingMode
        {
            IncludeAnswer,
            AnswerExternally
        }

        /// <summary>
        /// Keys for each entry in the Servers list of a config entity.
        /// </summary>
        public enum ServerFields {
            HostDisplayName,
            HostDescription,
            HostAddress,
            HostPort,
            HostSharedSecret,
            HostCustomPromptMechChosen,
            ReceiveTimeout,
            MaxAttempts,
            UserIdSubstAttr,
            UserIdCustomSubstAttrName
        }

        /// <summary>
        /// a helper function to get a sanitized version of the entity for log dumping purpose
        /// </summary>
        /// <param name="entity">the config entity to wipe out secrets</param>
        /// <returns>the sanitized version of config entity</returns>
        private static DataEntity SanitizeConfig(DataEntity entity)
        {
            // Works on a deep copy so the entity passed in keeps its real secrets; only the copy
            // is redacted.
            DataEntity config = entity.DeepCopy();
            if (config == null)
            {
                return null;
            }

            // Secrets at this level are masked, and the loop below repeats this for every nested
            // list such as Clients or Servers, at any depth.
            if (config.Has(Fields.ClientSecret))
            {
                config.Set(Fields.ClientSecret, "<redacted>");
            }
            if (config.Has(ServerFields.HostSharedSecret))
            {
                config.Set(ServerFields.HostSharedSecret, "<redacted>");
            }

            // Only properties that hold a list of entities are sanitized recursively; a secret
            // inside a single nested entity that is not in a list is left as is.
            foreach (var propName in config.PropertyNames)
            {
                List<DataEntity> entities;
                if (config.TryGet(propName, out entities))
                {
                    var sanitizedEntities = new List<DataEntity>();
                    for (int i = 0; i < entities.Count; i++)
                    {
                        sanitizedEntities.Add(SanitizeConfig(entities[i]));
                    }

                    // Every list property is replaced with its sanitized copy, so the secrets in
                    // the nested entities are masked too.
                    config.Set(propName, sanitizedEntities);
                }
            }

            return config;
        }

        /// <summary>
        /// a safe way to dump the config for logging with secrets sanitized
        /// </summary>
        /// <param name="entity">the config entity to dump</param>
        /// <returns>a string dump of the sanitized version of config</returns>
        public static string DumpSanitizedConfig(DataEntity entity)
        {
            // A null entity gives the literal text "null", so a log line still shows something.
            if (entity == null)
            {
                return "null";
            }

            DataEntity config = SanitizeConfig(entity);
            if (config == null)
            {
                // A null result here means DeepCopy returned null.
                return "error sanitizing entity";
            }

            return config.Dump();
        }
    }
}
