namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Values of AgentSettings.MfaSource (the registry's MfaSource: 1 is the RADIUS server).
    /// </summary>
    public static class MfaSource
    {
        public const int MfaSourceRadius = 1;
    }
}
