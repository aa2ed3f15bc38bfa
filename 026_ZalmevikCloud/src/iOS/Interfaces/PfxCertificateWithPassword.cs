using System;

    namespace Zalmevik.Cloud.iOS.Interfaces
    {
        /// <summary>
        /// Carries a PFX together with its password, so instances hold secret material and should
        /// not be logged.
        /// </summary>
        [Serializable]
        public class PfxCertificateWithPassword
        {
            /// <summary>
            /// Base64 string of PFX file 
            /// </summary>
            public string PfxBase64 { get; set; }

            /// <summary>
            /// PFX password
            /// </summary>
            public string Password { get; set; }

        }
    }
