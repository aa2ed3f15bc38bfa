namespace Zalmevik.DirectControl.GroupPolicy.MMC.Branding.Zalmevik
{
    /// <summary>
    /// Names the branding strings (Resources.resx beside this file) for Branding.Resources' ResourceManager.
    /// </summary>
    internal class Resources
    {
    }
}
