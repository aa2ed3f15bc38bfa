namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Values of AgentSettings.MfaSource (the registry's MfaSource, 045's MfaSourceId: 1 is the RADIUS
    /// server), and the one past them: the offline (YubiKey) profile.
    /// </summary>
    public static class MfaSource
    {
        public const int MfaSourceRadius = 1;
        public const int Offline = MfaSourceRadius + 1;
    }
}
