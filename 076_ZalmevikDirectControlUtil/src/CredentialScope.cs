namespace Zalmevik.DirectControl.Util
{
    /// <summary>
    /// Whether a cached credential is for one domain or a whole forest.
    /// </summary>
    public enum CredentialScope
    {
        Domain,
        Forest
    }
}
