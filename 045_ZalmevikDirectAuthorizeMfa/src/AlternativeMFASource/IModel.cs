namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    /// <summary>
    /// State that a settings dialog reads to render itself.
    /// </summary>
    public interface IModel
    {
        // Text for the model
        string SettingName { get; }

        // Ok button ready or not
        bool OkEnabled { get; }

        // Status for the model
        string Status { get; }
    }
}
