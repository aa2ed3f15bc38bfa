/*
 * Connects the RADIUS settings control to its model. The constructor subscribes to the control's
 * update event, copies the model values and lock flags into the control, and clears OkEnabled.
 * Each later edit writes into the matching model container and recomputes OkEnabled. OnConfirm
 * commits the pending values. OnCancel discards them and copies the restored values back into the
 * control.
 */
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    public class RadiusSettingsController:IController
    {
        internal const string DUMMY_SECRET = "XXXXXXXXXXXX";
        internal RadiusSettingsModel Model { get; private set; }
        internal RadiusSettingUserControl UserControl { get; private set; }

        /// <summary>
        /// Starts with an empty handler so that raising it in usercontrol_OnUIUpdate needs no null
        /// check.
        /// </summary>
        public event UpdateUIFunc OnUpdate = () => { };
        
        public void OnConfirm()
        {
            Model.Comit();
        }
        void UpdateValues()
        {
            UserControl.UpdateValue("IP", (string)Model.RadiusServerIP, Model.RadiusServerIP.Locked);
            UserControl.UpdateValue("Port", (int)Model.RadiusServerPort, Model.RadiusServerPort.Locked);
            UserControl.UpdateValue("PreSharedSecret", (string)Model.PreSharedSecret, false);//always unlocked
            UserControl.UpdateValue("Enabled", (bool)Model.Enabled, Model.Enabled.Locked);
            UserControl.UpdateValue("ReceiveTimeout", (int)Model.ReceiveTimeout, Model.ReceiveTimeout.Locked);
        }

        public void OnCancel()
        {
            Model.Discard();
            UpdateValues();
            UserControl.RefreshGPEnabled();
        }

        public RadiusSettingsController(RadiusSettingsModel model, RadiusSettingUserControl usercontrol)
        {
            Model = model;

            UserControl = usercontrol;
            UserControl.OnUIUpdate += new RadiusSettingUserControl.UserControlUpdateFunc(usercontrol_OnUIUpdate);
            UpdateValues();
            usercontrol.RefreshGPEnabled();
            Model.OkEnabled = false;
        }
        /// <summary>
        /// A name outside the five cases changes nothing in the model but still recomputes
        /// OkEnabled and raises OnUpdate. The int and bool cases unbox with a cast, so a value of
        /// another type throws. The string cases use "as", which stores null instead.
        /// </summary>
        void usercontrol_OnUIUpdate(string name, object value)
        {
            switch (name)
            {
                case "IP":
                    Model.RadiusServerIP.Value = value as string;
                    break;
                case "Port":
                    Model.RadiusServerPort.Value = (int)value;
                    break;
                case "PreSharedSecret":
                    Model.PreSharedSecret.Value = value as string;
                    break;
                case "ReceiveTimeout":
                    Model.ReceiveTimeout.Value = (int)value;
                    break;
                case "Enabled":
                    Model.Enabled.Value = (bool)value;
                    break;
            }
            // OK is enabled only while at least one of the five settings, including the secret,
            // reports pending changes.
            Model.OkEnabled = (Model.RadiusServerIP.HasPendingChanges 
                        || Model.RadiusServerPort.HasPendingChanges 
                        || Model.ReceiveTimeout.HasPendingChanges 
                        || Model.PreSharedSecret.HasPendingChanges)
                        || Model.Enabled.HasPendingChanges;

            OnUpdate();
        }
    }
}
