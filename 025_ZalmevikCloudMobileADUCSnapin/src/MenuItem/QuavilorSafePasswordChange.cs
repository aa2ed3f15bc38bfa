/*
 * Sends an enforce-password-change command for each selected device through ProxyCommandRunner and
 * the iOS proxy. No confirmation messages are configured.
 */
using System.Collections.Generic;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    internal class QuavilorSafePasswordChange : ContextMenuItem
    {
        /// <summary>
        /// The devices captured from the selection; this is the only input the command uses.
        /// </summary>
        private readonly IEnumerable<Computer> m_selectedItems;

        #region constructor/destructor

        public QuavilorSafePasswordChange(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        #endregion

        #region properties

        public override string Name
        {
            get { return Resources.MENUITEM_SAFE_PASSWORD_CHANGE; }
        }
        public override string Desc
        {
            get { return Resources.MENUDESC_SAFE_PASSWORD_CHANGE; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Unlike the other items here, there is no static overload, so the command can only run on
        /// the selection given to the constructor.
        /// </summary>
        public override void Invoke()
        {
            // Only title and outcome texts are set; the runner gets no confirm prompts.
            var runner = new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_SAFE_PASSWORD_CHANGE,
                SuccessMessage = Resources.INFO_SAFE_PASSWORD_CHANGE_ONE,
                SuccessManyMessage = Resources.INFO_SAFE_PASSWORD_CHANGE_ALL,
                FailMessage = Resources.ERROR_SAFE_PASSWORD_CHANGE_ONE,
                FailManyMessage = Resources.ERROR_SAFE_PASSWORD_CHANGE_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_SAFE_PASSWORD_CHANGE_WITH_REASON,
                ErrorMessage = Resources.ERROR_SAFE_PASSWORD_CHANGE_ONE,
                ErrorMessageMultiple = Resources.ERROR_SAFE_PASSWORD_CHANGE,
            };
            // Each device is addressed by DeviceUDID, and the proxy's result goes back to the
            // runner unchanged.
            runner.Run<IiOSInternalProxy>(m_selectedItems, (channel, computer) => channel.EnforcePasswordChange(computer.DeviceUDID));
        }

        #endregion
    }
}
