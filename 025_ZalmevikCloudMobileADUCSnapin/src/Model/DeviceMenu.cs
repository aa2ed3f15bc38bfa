using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.Model
{
	class DeviceMenu
	{
		#region Members
		private readonly IEnumerable<Computer> m_items;
		private bool? m_canDoActions;
		#endregion


		#region Constructors
		protected DeviceMenu(IEnumerable<Computer> computers)
		{
			// The selection is copied so later reads see a fixed list even if the caller's
			// enumerable changes.
			m_items = computers.ToList();
		}

		/// <summary>
		/// Determines if all related tenants are set to be in cloud-only mode.
		/// </summary>
		/// <param name="computers">the selected computers</param>
		/// <returns>whether all related tenants are set to be in cloud-only mode.</returns>
		private static bool IsAllInCloudGpMode(IEnumerable<Computer> computers)
		{
			// With no tenant mode settings, the menu is never hidden for cloud-only mode.
			var tenantGpMode = Settings.GetGpModeForTenant();
			if (tenantGpMode == null)
			{
				return false;
			}
			
			var tenants = from comp in computers
						  select comp.CustomerId;

			// check whether all the tenants are in cloud-only GP mode.
			var all = true;
			foreach (var tenant in tenants.Distinct())
			{
				// Every distinct tenant must be present and set to Cloud; one missing or different
				// tenant makes the result false.
				all = tenantGpMode.ContainsKey(tenant) && tenantGpMode[tenant] == Zalmevik.Cloud.Core.Interfaces.GpMode.CloudGp.ToString();
				if (!all)
				{
					break;
				}
			}

			return all;
		}
		#endregion


		public static IList<ContextMenuItem> GetMenuItems(IEnumerable<Computer> computers, Control control = null, bool showProperties = false)
		{
			bool isAllInCloudGpMode = IsAllInCloudGpMode(computers);
			var items = new List<ContextMenuItem>();
			var menu = new DeviceMenu(computers);
			// Flavor checks are lazy so only the branches actually taken scan the selection.
			var allQuavilorSSO = new System.Lazy<bool>(() => computers.All(c => c.DeviceFlavor.HasFlag(Computer.Flavor.QuavilorSSO)));
			var anyQuavilorSSO = new System.Lazy<bool>(() => computers.Any(c => c.DeviceFlavor.HasFlag(Computer.Flavor.QuavilorSSO)));
			var allQuavilorKnox = new System.Lazy<bool>(() => computers.All(c => c.DeviceFlavor.HasFlag(Computer.Flavor.QuavilorKnox)));
			var allQuavilorSafe = new System.Lazy<bool>(() => computers.All(c => c.DeviceFlavor.HasFlag(Computer.Flavor.QuavilorSafe)));
			var allZalmevikSSO = new System.Lazy<bool>(() => computers.All(c => c.DeviceFlavor.HasFlag(Computer.Flavor.ZalmevikSSO)));
			var anyZalmevikSSO = new System.Lazy<bool>(() => computers.Any(c => c.DeviceFlavor.HasFlag(Computer.Flavor.ZalmevikSSO)));
			var allWebEnrolled = new System.Lazy<bool>(() => computers.All(c => c.EnrollmentType != null && c.EnrollmentType == "Web"));

			// don't add device management and inventory menu items if all selected tenants chose the cloud-only GP mode.
			// the cloud admin portal has the device management functionalities when in cloud-only GP mode.
			if (!isAllInCloudGpMode)
			{
				// SSO flavors are exclusive groups: any Quavilor SSO device hides the ordinary
				// actions and shows the container group only when every device is Quavilor SSO; a
				// mixed selection gets no action items.
				if (anyQuavilorSSO.Value)
				{
					if (allQuavilorSSO.Value)
					{
						items.Add(new MenuItem.QuavilorKnoxContainerGroup(menu.m_items)
						{
							IsEnabled = menu.CanDoActions
						});
					}
				}
				else if (anyZalmevikSSO.Value)
				{
					// For Zalmevik SSO, the SSO group appears only when every device has that
					// flavor and the selection is not entirely web-enrolled.
					if (allZalmevikSSO.Value && !allWebEnrolled.Value)
					{
						items.Add(new MenuItem.SsoMgmtGroup(menu.m_items)
						{
							IsEnabled = menu.CanDoActions
						});
					}
				}
				else
				{
					items.Add(new MenuItem.Ping(menu.m_items)
					{
						IsEnabled = menu.CanDoActions
					});
					items.Add(new MenuItem.DeviceMgmtGroup(menu.m_items)
					{
						IsEnabled = menu.CanDoActions
					});
					if (allQuavilorKnox.Value || allQuavilorSafe.Value)
					{
						items.Add(new MenuItem.QuavilorSafeInventoryGroup(menu.m_items)
						{
							IsEnabled = menu.CanDoActions
						});
					}
					if (allQuavilorKnox.Value)
					{
						items.Add(new MenuItem.QuavilorKnoxContainerGroup(menu.m_items)
						{
							IsEnabled = menu.CanDoActions
						});
					}
					if (!allWebEnrolled.Value)
					{
						items.Add(new MenuItem.SsoMgmtGroup(menu.m_items)
						{
							IsEnabled = menu.CanDoActions
						});
					}
				}
			}
			// The property page is offered only for exactly one selected device, and stays enabled
			// whatever CanDoActions says.
			if (showProperties && computers.Any() && !computers.Skip(1).Any())
			{
				items.Add(new MenuItem.PropertyPage(menu.m_items, control)
				{
					IsEnabled = true
				});
			}
			return items;
		}

		#region Map to MenuItems

		public static void ShowProperties(Computer computer, Control control)
		{
			MenuItem.PropertyPage.Invoke(computer, control);
		}

		public static void InvokePing(IEnumerable<Computer> computers)
		{
			MenuItem.Ping.Invoke(computers);
		}

		public static void InvokeRemoveProfile(IEnumerable<Computer> computers)
		{
			MenuItem.RemoveProfile.Invoke(computers);
		}

		public static void InvokeUnenroll(IEnumerable<Computer> computers)
		{
			MenuItem.Unenroll.Invoke(computers);
		}

		public static void InvokeRemoteWipe(IEnumerable<Computer> computers)
		{
			MenuItem.RemoteWipe.Invoke(computers);
		}

		public static void InvokeOSXRemoteWipe(IEnumerable<Computer> computers)
		{
			MenuItem.OSXRemoteWipe.Invoke(computers);
		}

		public static void InvokeOSXRemoteLock(IEnumerable<Computer> computers)
		{
			MenuItem.OSXRemoteLock.Invoke(computers);
		}

		public static void InvokeRemoteLock(IEnumerable<Computer> computers)
		{
			MenuItem.RemoteLock.Invoke(computers);
		}

		public static void InvokeRemoteUnlock(IEnumerable<Computer> computers)
		{
			MenuItem.RemoteUnlock.Invoke(computers);
		}

		public static void InvokeCheckAndUpdatePolicy(IEnumerable<Computer> computers)
		{
			MenuItem.CheckAndUpdatePolicy.Invoke(computers);
		}

		public static void InvokeReinstallProfiles(IEnumerable<Computer> computers)
		{
			MenuItem.ReinstallProfile.Invoke(computers);
		}

		public static bool CheckCanDoActions(IEnumerable<Computer> computers)
		{
			var menu = new DeviceMenu(computers);
			return menu.CanDoActions;
		}
		#endregion


		protected bool CanDoActions
		{
			get
			{
				if (!m_canDoActions.HasValue)
				{
					// Computed once per menu: false for an empty selection, or if any device has
					// no UDID or is disabled.
					m_canDoActions = m_items.Any() && m_items.All(c => c.IsiOS && c.Enabled);
				}
				return m_canDoActions.Value;
			}
		}

		public IEnumerable<Computer> SelectedItems
		{
			get { return m_items; }
		}
	}
}
