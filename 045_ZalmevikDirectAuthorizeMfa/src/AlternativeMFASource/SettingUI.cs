using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    /// <summary>
    /// The model, control and controller of one feature's settings, which a generic settings
    /// dialog shows together.
    /// </summary>
    public abstract class SettingUI
    {
        public IModel Model { get; protected set; }
        public UserControl UserContorl { get; protected set; }
        public IController Controller { get; protected set; }
    }
}
