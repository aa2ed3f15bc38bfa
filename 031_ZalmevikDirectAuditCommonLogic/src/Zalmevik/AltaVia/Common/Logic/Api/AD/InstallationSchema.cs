/*
 * Maps each InstallationAttribute to the directory attribute that holds it and, for values packed
 * into a shared attribute, to the cram key that tags that value as "key:value". The static helpers
 * build such tagged strings for the version, installation id and name, using the same format and
 * keys that the constructor registers. ReadAttributes lists the Keywords,
 * ServiceBindingInformation and CreateTimeStamp directory attributes.
 */
using System;
using System.DirectoryServices;
using System.Globalization;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAudit.Common.Logic.Api.AD
{
    #region Installation definitions

    /// <summary>
    /// Installation attrubute list class definition
    /// </summary>
    internal class InstallationSchema : Schema<InstallationAttribute>
    {
        #region Version ID

        /// <summary>
        /// Version value
        /// </summary>
        internal const string VERSION = "Zalmevik.Vegas.Installation.1";
        /// <summary>
        /// The constants it reads are compile-time values, so declaring them further down still
        /// works; the result is "Version:" followed by VERSION, formatted with the invariant
        /// culture so it does not depend on locale.
        /// </summary>
        internal static readonly String VersionValue = String.Format(CultureInfo.InvariantCulture, CRAM_FORMAT, CRAM_KEY_VERSION, VERSION);

        #endregion Version ID

        #region Cram keys

        /// <summary>
        /// Each key is the text before the colon in a crammed value, so a key here must match the
        /// one in stored values for that value to be found.
        /// </summary>
        internal const string CRAM_KEY_VERSION = "Version";                     // Version
        internal const string CRAM_KEY_INSTALL_ID = "InstallationId";           // Installation id
        internal const string CRAM_KEY_NAME = "InstallationName";               // Installation name
        internal const string CRAM_KEY_LICENSE = "License";                     // License

        internal const string CN_PREFIX = "Vegas-Installation-";                // CN prefix
        /// <summary>
        /// Joins key and value with a colon. For example, CRAM_KEY_INSTALL_ID and a guid give
        /// "InstallationId:" followed by the guid text.
        /// </summary>
        internal const string CRAM_FORMAT = "{0}:{1}";                          // Cram format

        #region Postsetup-related settings

        /// <summary>
        /// The constructor registers the reporting and video-audit keys under Keywords, and the
        /// popup keys under Url.
        /// </summary>
        internal const string CRAM_KEY_REPORTING_DATABASE_SERVER = "ReportingDatabaseServer";  // Reporting database server
        internal const string CRAM_KEY_REPORTING_DATABASE_NAME = "ReportingDatabaseName";      // Reporting database name
        internal const string CRAM_KEY_REPORTING_ENGINE = "ReportingEngine";                   // Reporting engine
        internal const string CRAM_KEY_POPUP_MESSAGE = "PopupMessage";                         // Popup message
        internal const string CRAM_KEY_POPUP_MESSAGE_FILENAME = "PopupMessageFile";            // Popup message file name
        internal const string CRAM_KEY_POPUP_IMAGE = "PopupImage";                             // Popup image
        internal const string CRAM_KEY_POPUP_IMAGE_FILENAME = "PopupImageFile";                // Popup image file name
        /// <summary>
        /// Registered in the constructor under Url, like the other popup keys.
        /// </summary>
        internal const string CRAM_KEY_POPUP_ENABLED = "PopupEnabled";
        internal const string CRAM_KEY_DISABLE_VIDEO_AUDIT = "DisableVideoAudit";

        #endregion Postsetup-related settings

        #endregion Cram keys

        #region Cram methods

        /// <summary>
        /// Returns the installation id value
        /// </summary>
        internal static String GetInstallIdValue(Guid id)
        {
            // Guid.ToString() with no argument gives the 36-character hyphenated form, such as
            // "InstallationId:" plus 8-4-4-4-12 hex digits; that text holds only hex digits and
            // hyphens, so it is joined unencoded.
            return String.Format(CultureInfo.InvariantCulture, CRAM_FORMAT, CRAM_KEY_INSTALL_ID, id.ToString());
        }

        /// <summary>
        /// Returns the installation name value
        /// </summary>
        internal static String GetInstallNameValue(String install)
        {
            // Unlike the guid, the free-text name is passed through CrammedAttribute.Encode before
            // it is joined with its key.
            return String.Format(CultureInfo.InvariantCulture, CRAM_FORMAT, CRAM_KEY_NAME, CrammedAttribute.Encode(install));
        }

        #endregion Cram methods

        #region ClassType and AttributeType

        /// <summary>
        /// ClassType of SCP
        /// </summary>
        internal static readonly ClassType ObjectClass = ClassType.Scp;

        /// <summary>
        /// Name attribute type
        /// </summary>
        internal static readonly AttributeType NameAttribute = AttributeType.Keywords;

        /// <summary>
        /// Version attribute type
        /// </summary>
        internal static readonly AttributeType VersionAttribute = AttributeType.Keywords;

        /// <summary>
        /// Installation guid attribute type
        /// </summary>
        internal static readonly AttributeType InstallGuidAttribute = AttributeType.Keywords;

        internal static readonly AttributeType[] ReadAttributes = {
                                                         AttributeType.Keywords,
                                                         AttributeType.ServiceBindingInformation,
														 AttributeType.CreateTimeStamp
                                                      };
        #endregion ClassType and AttributeType

        #region Constructor

        /// <summary>
        /// Constructs the attribute list
        /// </summary>
        public InstallationSchema()
            : base()
        {
			// CreateTimeStamp and Databases are registered without a cram key, so each maps to its
			// directory attribute alone rather than to a tagged value inside Keywords.
			AddDefinition(InstallationAttribute.CreateTimeStamp, AttributeType.CreateTimeStamp);
            AddDefinition(InstallationAttribute.Version, AttributeType.Keywords, CRAM_KEY_VERSION);
            AddDefinition(InstallationAttribute.InstallId, AttributeType.Keywords, CRAM_KEY_INSTALL_ID);
            AddDefinition(InstallationAttribute.Name, AttributeType.Keywords, CRAM_KEY_NAME);
            AddDefinition(InstallationAttribute.License, AttributeType.Keywords, CRAM_KEY_LICENSE);
            AddDefinition(InstallationAttribute.Databases, AttributeType.ServiceBindingInformation);
            AddDefinition(InstallationAttribute.ReportingDatabaseServer, AttributeType.Keywords, CRAM_KEY_REPORTING_DATABASE_SERVER);
            AddDefinition(InstallationAttribute.ReportingDatabaseName, AttributeType.Keywords, CRAM_KEY_REPORTING_DATABASE_NAME);
            AddDefinition(InstallationAttribute.ReportingEngine, AttributeType.Keywords, CRAM_KEY_REPORTING_ENGINE);
            AddDefinition(InstallationAttribute.DisableVideoAudit, AttributeType.Keywords, CRAM_KEY_DISABLE_VIDEO_AUDIT);
            // The popup settings use the Url attribute instead of Keywords, but each is still
            // keyed, so several values share that one attribute and are told apart by the text
            // before the colon.
            AddDefinition(InstallationAttribute.PopupMessage, AttributeType.Url, CRAM_KEY_POPUP_MESSAGE);
            AddDefinition(InstallationAttribute.PopupMessageFile, AttributeType.Url, CRAM_KEY_POPUP_MESSAGE_FILENAME);
            AddDefinition(InstallationAttribute.PopupImage, AttributeType.Url, CRAM_KEY_POPUP_IMAGE);
            AddDefinition(InstallationAttribute.PopupImageFile, AttributeType.Url, CRAM_KEY_POPUP_IMAGE_FILENAME);
            AddDefinition(InstallationAttribute.PopupEnabled, AttributeType.Url, CRAM_KEY_POPUP_ENABLED);
        }

        #endregion Constructor
    }

    #endregion Installation definitions
}
