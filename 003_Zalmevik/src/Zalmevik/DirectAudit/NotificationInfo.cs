/*
 * Finds this machine's audit installation object in Active Directory and reads the popup notice
 * settings from it. The static LoadNotificationInfo tries three sources in order: a group policy
 * GUID, then the locally stored GUID, then the locally stored installation id. It builds an
 * instance through the matching constructor and returns null rather than throwing on any failure.
 * Each constructor connects to a forest and runs one search. It passes the object found to the
 * private loader, which decodes the object's Url values into a PopupInfo returned by
 * GetNotificationPopup.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Security;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.Garratia.Vegas.Common;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit {
    /// <summary>
    /// This class contains all of the Notification configuration settings per installation.
    /// </summary>
    public class NotificationInfo {
        private const string VEGAS_INSTALLATION_VERSION = "Version:Zalmevik.Vegas.Installation.1";
        private const string INSTALLATION_ID_KEYWORD = "InstallationId";
        private const string INSTALLATION_NAME_KEYWORD = "InstallationName";

        public static NotificationInfo LoadNotificationInfo() {
          try {
            Log.Verbose( "getting InstallationInfo ");
            string installationGuid;
            AdGuid adGuid = null;
            // Group policy supplies only the GUID. A missing or empty value, or one AdGuid
            // rejects, leaves adGuid null so the local settings are tried next.
            try {
                // Load configuration from group policy first
                // NOTE: We only get the Installation Id from Group Policy.
                // The other config values will be loaded from AD.
                PolicyList registryPolicy = new PolicyList(GroupPolicy.GetMachineGPOList(GPExtension.REGISTRY_GP_EXTENSION),
                                                           RegistrySchema.Common.COMMON_KEY);
                installationGuid = registryPolicy.GetString(RegistrySchema.Common.INSTALLATION_GUID, null);
                Log.Verbose( "Group Policy indicates the InstallationGuid is: {0}", installationGuid ?? "not set");
                if (!String.IsNullOrEmpty(installationGuid))
                    adGuid = new AdGuid(installationGuid);
            } catch (Exception e) {
                // There is no way to check if the computer is joined to a domain, so just log and continue
                Log.Verbose( "Unable to read group policy: {0}", e.Message);
            }

            if (adGuid == null)
                adGuid = AgentSettings.InstallationGuid;  // if agent has been locally configured, gets from registry.

            if (adGuid != null) {
                Log.Verbose( "The agent has been configured with GP to use the Installation with Guid {0}", adGuid );
                try {
                    // Only NotFoundException is handled here. The GUID constructor reports no
                    // match or several matches with plain exceptions, which reach the outer catch
                    // and also give null.
                    return new NotificationInfo( adGuid );
                }
                catch (NotFoundException) {
                    string msg = SafeFormat.Format("Unable to find an installation with Guid {0}", adGuid);
                    Log.Warning( "{0}", msg);

                    return null;
                }
            } else {
                Log.Verbose( "No installation guid has been configured with GP.");

                Guid installationId = AgentSettings.InstallationId;
                // An empty Guid is mapped to null so it takes the not-configured branch.
                String strInstallationId = (installationId == Guid.Empty) ? null : installationId.ToString();

                if (strInstallationId != null) {
                    Log.Verbose( "The Agent has been locally configured to use the installation with id {0}", strInstallationId);
                    try {
                        return new NotificationInfo( strInstallationId );
                    }
                    catch (NotFoundException) {
                        string msg = SafeFormat.Format("Unable to find an installation with id {0}", strInstallationId);
                        Log.Warning( "{0}", msg);
                        return null;
                    }
                } else {
                    Log.Verbose("{0}", "The Agent has not been configured with an installation");
                    return null;
                }
            }
          } catch (Exception e) {
            // Any unexpected failure, whether from settings reads or a constructor, is logged and
            // turned into null, so callers need only test for null.
            Log.Verbose( "Unable to determine Agent configuration: {0}", e);
            String msg = SafeFormat.Format("Unable to update the agent configuration at this time -- will try again later.");
            Log.Verbose( "{0}  Detailed error: {1}", msg, e);
            
            return null;
          }
        }


        // m_popupInfo will be loaded from SCP information
        //   * if not found, use the information from the popupinfo.xml file

        private PopupInfo m_popupInfo = new PopupInfo();

        // search by adGuid

        public NotificationInfo(AdGuid adGuid) {
            // Searches the forest of the GUID's domain for the object whose binary objectGUID
            // equals this GUID, and demands exactly one match.
            using (ADForest forest = ADForest.CreateInstance(adGuid.DomainName))
            {
                forest.Connect();

                SearchFilter filter = SearchFilter.EqualityMatch(AttributeType.ObjectGuid, adGuid.Guid.ToByteArray());

                using( IDirectoryObjectCollection objects = DirectoryServiceHelper.Find(forest, filter,
                    AttributeType.Keywords,
                    AttributeType.Url,
                    AttributeType.ServiceBindingInformation,
                    AttributeType.DistinguishedName)
                ) {
                    if (objects == null || objects.Count == 0)
                        throw new Exception("Unable to find the Installation SCP with Guid " + adGuid.Guid);

                    if (1 < objects.Count)
                        throw new Exception("Multiple Installation SCP's found with same Guid " + adGuid.Guid);

                    DirectoryObject installation = objects.GetOne();
                    LoadNotificationInfo( installation );
                }
            }
        }

        // for installation id

        public NotificationInfo(string installationId) {
            // Uses the machine's own domain. The two-argument constructor lets a caller name
            // another.
            string domainName = SystemInfo.GetDomainName();
            LoadNotificationInfo(installationId, domainName);
        }

        public NotificationInfo(string installationId, string domainName) {
            LoadNotificationInfo(installationId, domainName);
        }

        private void LoadNotificationInfo(string installationId, string domainName) {
            // An empty domain name is passed on as null, and the not-found message then shows the
            // domain as <any>.
            if ( String.IsNullOrEmpty(domainName) )
                domainName = null;

            using (ADForest forest = ADForest.CreateInstance(domainName))
            {
                forest.Connect();

                // Both keywords must be present: the installation version marker and
                // "InstallationId:" followed by the id. For example, id 42 gives the keyword
                // InstallationId:42.
                SearchFilter filter = SearchFilter.And(
                    SearchFilter.EqualityMatch(AttributeType.Keywords, VEGAS_INSTALLATION_VERSION),
                    SearchFilter.EqualityMatch(AttributeType.Keywords, "InstallationId:" + installationId));

                using (IDirectoryObjectCollection objects = DirectoryServiceHelper.Find(forest, filter,
                    AttributeType.Keywords,
                    AttributeType.Url,
                    AttributeType.ServiceBindingInformation)
                ) {
                    // No match raises NotFoundException, which the static loader catches by type.
                    // Several matches are allowed here: each is traced, and the one returned by
                    // GetOne is used.
                    if (objects == null || objects.Count == 0)
                        throw new NotFoundException(String.Format("Installation with id '{0}' could not be found in domain {1}",
                            installationId, String.IsNullOrEmpty(domainName) ? "<any>" : domainName));

                    foreach (DirectoryObject installation in objects) {
                        Log.Trace("Found installation SCP {0}", installation.DN);
                    }
                    LoadNotificationInfo(objects.GetOne());
                }
            }
        }

        private void LoadNotificationInfo(DirectoryObject installation) {
            var installationValues = installation.Properties[AttributeType.Url];
            // The Url attribute is cast to a string array. Each entry is decoded by
            // CrammedAttribute into a name and value.
            List<String> urlValues = new List<string>( (String[])(installationValues) );
            IEnumerable<CrammedAttribute> attributes = CrammedAttribute.DecodeAttributes( urlValues );

            // get if notification is enabled
            string value = GetUrlValue( attributes, POPUPENABLED_KEYWORD );
            if (!string.IsNullOrEmpty(value)) {
                // Convert.ToBoolean accepts only "true" or "false", in any case, and throws on
                // other text. That aborts the constructor and makes the static loader return null.
                m_popupInfo.PopupEnabled = Convert.ToBoolean(value);
            }
            // get popup message, depending on PopupMessageFile
            m_popupInfo.PopupMessage = GetUrlValue( attributes, POPUPMESSAGE_KEYWORD );
            m_popupInfo.PopupMessageFile = GetUrlValue( attributes, POPUPMESSAGEFILENAME_KEYWORD );
            // get popup image, depending on PopupImageFile
            m_popupInfo.PopupImage = GetUrlValue( attributes, POPUPIMAGE_KEYWORD );
            m_popupInfo.PopupImageFile = GetUrlValue( attributes, POPUPIMAGEFILENAME_KEYWORD );
        }

        public PopupInfo GetNotificationPopup() {
          // Returns the stored instance itself, so a caller's changes show up in this object.
          return m_popupInfo;
        }

        // Attribute information keywords and methods for encoding/decoding notificationInfo
        // info to ServiceBindingInformation url.

        // Popup
        public static readonly String POPUPENABLED_KEYWORD = "PopupEnabled";
        // For popup message or image, if Message/Image field is null, get information from MessageFile/ImageFile
        public static readonly String POPUPIMAGE_KEYWORD = "PopupImage";
        public static readonly String POPUPIMAGEFILENAME_KEYWORD = "PopupImageFile";
        public static readonly String POPUPMESSAGEFILENAME_KEYWORD = "PopupMessageFile";
        public static readonly String POPUPMESSAGE_KEYWORD = "PopupMessage";

        private static string GetUrlValue(IEnumerable<CrammedAttribute> attributes, String urlEntryName) {
            // Linear scan with an ordinal, case-sensitive name match; the first entry with that
            // name wins. For example, two PopupMessage entries yield the first one's value. Null
            // means the name is absent.
            foreach (CrammedAttribute attr in attributes) {
                if (attr.Name == urlEntryName) {
                    return attr.Value;
                }
            }
            return null;
        }
    }
}
