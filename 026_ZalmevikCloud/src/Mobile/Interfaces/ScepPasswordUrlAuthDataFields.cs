using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Mobile.Interfaces
{
    /// <summary>
    /// Keys for fields in <see cref="DataEntity" /> to be used for
    /// authentication with challenge password URL.
    /// </summary>
    public enum ScepPasswordUrlAuthDataFields
    {
        /// <summary>
        /// Basic authentication username field.
        /// </summary>
        BasicAuthUserName = 0,

        /// <summary>
        /// Basic authentication password field.
        /// </summary>
        BasicAuthPassword = 1,
    }
}
