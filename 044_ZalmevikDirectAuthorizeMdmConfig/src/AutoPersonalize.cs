using Cfw = Zalmevik.Garratia;
using System;
using System.Security;
using System.Security.Principal;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;

namespace Zalmevik.DirectAuthorize.Mdm.Config
{
    /// <summary>
    /// Do the auto personalization to cover the case when a device marked as on-behavof but never been personalized when device registered
    /// </summary>
    internal class AutoPersonalize
    {
        /// <summary>
        /// Start the AutoPersonalize
        /// </summary>
        public void Run()
        {
            PersonalizeIfNeeded();
        }

        ///<summary>
        ///Do the personalization for the current user using current profile. This is only for personalizations that are normally
        ///done on a scheduled basis. 
        ///</summary>
        ///<returns>Returns the true if personalization is completed, false otherwise</returns>
        private bool PersonalizeIfNeeded()
        {
            try
            {
                // A blank value means the device is not on behalf of any user, so there is nothing
                // to personalize.
                var endpointOnBehalfOfSid = AgentSettings.EndpointOnBehalfOfSid;
                // Until UserOnBehalfOf is set to non-null value, we should not do personalize. If sid is not null or empty string, the device is either 1) user on-behalf-of device 2) admin on-behalf-of user device.
                if (string.IsNullOrWhiteSpace(endpointOnBehalfOfSid))
                {
                    //Not in order to be on-behalf-of user device, no need to do personalize
                    return false;
                }

                // For user on-behalf-of device, only check device personalization for the user on-behalf-of user, if EndpointPersonalSid is not empty, it should be same as the the on-behalf-of user sid, if not we should not do personalize for current user.
                // For admin on-behalf-of user device, the current user can be EndpointPersonalSid user or EndpointOnBehalfOfSid sid, so check both of them
                using (var user = WindowsIdentity.GetCurrent())
                {
                    var endpointPersonalSid = AgentSettings.EndpointPersonalSid;
                    // If the current user already has the personal SID, the device is already
                    // personalized for that user and nothing is done.
                    if (!string.IsNullOrWhiteSpace(endpointPersonalSid) && user.User == new SecurityIdentifier(endpointPersonalSid))
                    {
                        return false;
                    }

                    // Only the on-behalf-of user may trigger personalization; any other signed-in
                    // account is skipped.
                    if (user.User != new SecurityIdentifier(endpointOnBehalfOfSid))
                    {
                        return false;
                    }

                    // A personal SID that belongs to another user means the device has already been
                    // personalized, so it is skipped.
                    if (!string.IsNullOrWhiteSpace(endpointPersonalSid) && user.User != new SecurityIdentifier(endpointPersonalSid))
                    {
                        return false;
                    }
                }
                
                //at this point we know that we are not personalized because EndpointPersonalSid is null or empty,
                //so we should just personalize because a user can only do device personalization when AssociatedNetworkUsers is configured
                var deviceId = AgentSettings.EndpointRegedDeviceId;
                
                // Without a registered device id there is nothing to personalize against, so this
                // is logged at verbose level only.
                if (string.IsNullOrWhiteSpace(deviceId))
                {
                    // Couldn't get the device Id from cloud, skip the auto personalization
                    Cfw.Log.Verbose("Cannot get device Id from cloud which use for personalization");
                    return false;
                }

                // Personalization failures surface as exceptions and go to the catch below, so
                // true is returned only after the cloud call succeeds.
                var cloudJoin = CloudJoin.CreateFromConfiguredTenant();
                //If something is wrong, we will receive exception here
                cloudJoin.PersonalizeEndpoint(null, deviceId);
                Cfw.Log.Information("Auto personalize device successfully.");
                return true;
            }
            catch (Exception e)
            {
                // Every failure, including a malformed SID string rejected by the
                // SecurityIdentifier constructor, is swallowed and logged at verbose level, so Run
                // never throws.
                Cfw.Log.Verbose("Cannot do the auto personalization check, skipping.... Reason : {0}", e);
            }
            return false;
        }
    }
}
