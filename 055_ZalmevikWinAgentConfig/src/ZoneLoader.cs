using Cfw = Zalmevik.Garratia;
namespace Zalmevik.WinAgent.Config
{
	using Cfw;
	using Cfw.DirectoryServices;
	using Cfw.DirectoryServices.ActiveDirectory;
	using Properties;
	using DirectAuthorize.Mfa;
	using System;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows.Forms;
	using System.Collections.Generic;

	internal struct ZoneInfo
	{
		public string ZoneName { get; set; }
		public string Location { get; set; }
		public string ZoneType { get; set; }
		public AdGuid Guid { get; set; }
		public Uri CloudTenant { get; set; }
	}

	internal class ZoneLoadCompletedEventArgs : EventArgs
	{
		public ZoneLoadCompletedEventArgs(Exception error)
		{
			Error = error;
		}

		public Exception Error { get; private set; }
	}

	/// <summary>
	/// This class is the backend of a zone list control on the wizard.
	/// </summary>
	/// <remarks>
	/// This class keeps all the zone informations this wizard needs.
	/// It encapsulates the implementation details how each zone is loaded from the backend.
	/// And also it notifiles any property changes to the bound controls.
	/// </remarks>
	internal class ZoneLoader : INotifyPropertyChanged
	{
		/// <summary>
		/// No-op handlers mean the events can be raised with no subscribers.
		/// </summary>
		public event EventHandler<ZoneLoadCompletedEventArgs> LoadCompleted = (c, d) => { };
		public event PropertyChangedEventHandler PropertyChanged = (c, d) => { };

		/// <summary>
		/// The displayName markers that identify a zone. The search filter, GetZoneType and
		/// IsValidHierarchicalZone must all use the same set.
		/// </summary>
		private const string CDC50_VERSION_STRING = "$CimsZoneVersion6";
		private const string CDC50_RFC2307_VERSION_STRING = "$CimsZoneVersion7";
		private const string CDC50_SFU_VERSION_STRING = "$CimsZoneVersion9";

		/// <summary>
		/// Tag of the placeholder row. It is a string, not an AdGuid, so IsZoneSelected rejects it
		/// and ListViewDrawItem draws it as centered text.
		/// </summary>
		private const string LOADING_ZONE_ITEM_TAG = "LOADING_ZONE";

		private readonly ListView m_listView;
		/// <summary>
		/// Kept in the same order as the list items once loading ends, because SelectedZone uses
		/// the list index to read this list.
		/// </summary>
		private readonly List<ZoneInfo> m_zones = new List<ZoneInfo>();

		private BackgroundWorker m_worker;
		private bool m_isLoading;

		/// <summary>
		/// Creates a loader for listView.
		/// </summary>
		/// <param name="listView">The list view control to load zones on it.</param>
		public ZoneLoader(ListView listView)
		{
			if (listView == null) throw new ArgumentNullException("listView");
			// Selection properties read only the first selected index.
			if (listView.MultiSelect) throw new ArgumentException("listView should not allow multiselection.");

			m_listView = listView;
			m_listView.SelectedIndexChanged += ListViewSelectedIndexChanged;
			// Owner draw lets the placeholder be drawn differently. All three draw events must be
			// handled, or headers, items and sub-items are not painted.
			m_listView.OwnerDraw = true;
			m_listView.DrawColumnHeader += ListViewDrawColumnHeader;
			m_listView.DrawItem += ListViewDrawItem;
			m_listView.DrawSubItem += ListViewDrawSubItem;
		}

		private static SearchFilter GetHierarchicalZoneFilter()
		{
			return SearchFilter.Or
			(
				SearchFilter.EqualityMatch(AttributeType.DisplayName, CDC50_VERSION_STRING),
				SearchFilter.EqualityMatch(AttributeType.DisplayName, CDC50_RFC2307_VERSION_STRING),
				SearchFilter.EqualityMatch(AttributeType.DisplayName, CDC50_SFU_VERSION_STRING)
			);
		}

		/// <summary>
		/// Gets/Sets whetheri the zone loader has already started fetching zones from the backend,
		/// while it's still running.
		/// </summary>
		public bool IsLoading
		{
			get
			{
				return m_isLoading;
			}

			set
			{
				ChangeProperty(ref m_isLoading, value, "IsLoading");
			}
		}

		/// <summary>
		/// Gets whether a zone item is selected or not.
		/// </summary>
		public bool IsZoneSelected
		{
			get { return m_listView.SelectedIndices.Count == 1 && m_listView.SelectedItems[0].Tag is AdGuid; }
		}

		/// <summary>
		/// Gets the selected zone index or null if no zone item is selected.
		/// </summary>
		public int? SelectedIndex
		{
			get { return IsZoneSelected ? m_listView.SelectedIndices[0] : null; }
		}

		/// <summary>
		/// Gets the selected zone or null if no zone item is selected.
		/// </summary>
		public ZoneInfo? SelectedZone
		{
			get { return SelectedIndex.HasValue ? m_zones[SelectedIndex.Value] : null; }
		}

		/// <summary>
		/// Kicks off the loading zone process
		/// </summary>
		/// <remarks>
		/// This method will return and keep the local process running
		/// to load zones from the backend directory asynchronously.
		/// Upon the completion of the loading, the LoadCompleted event will be raised.
		/// Other etensions of this class can use the event to be notified of the completion.		/// 
		/// </remarks>
		public void LoadZones()
		{
			// A repeated call while loading leaves the current list and results untouched.
			if (m_worker != null && m_worker.IsBusy)
			{
				// Already busy running a task, ignore the request.
				return;
			}

			try
			{
				m_listView.Enabled = false;
				m_listView.BeginUpdate();

				// Cleared together with the items so stale zones cannot line up with new rows.
				m_zones.Clear();

				m_listView.Items.Clear();
				m_listView.Items.Add(CreateLoadingItem());
			}
			finally
			{
				m_listView.EndUpdate();
			}

			// The worker is created once and reused, so its handlers are attached only once.
			if (m_worker == null)
			{
				m_worker = new BackgroundWorker();
				m_worker.WorkerReportsProgress = true;
				m_worker.WorkerSupportsCancellation = true;

				m_worker.DoWork += WorkerDoWork;
				m_worker.ProgressChanged += WorkerProgressChanged;
				m_worker.RunWorkerCompleted += WorkerRunWorkerCompleted;
			}

			m_worker.RunWorkerAsync();

			// Completion is raised on the UI thread after this method returns, so it always runs
			// after this line and IsLoading ends up false.
			IsLoading = true;
		}

		/// <summary>
		/// Cancels the current loading zone operation.
		/// </summary>
		/// <remarks>
		/// This method does nothing if there is no loading operation in progress.
		/// To prevent a deadlock, it's NOT safe to call this method inside the event handler which can directly or indirectly raises the LoadComleted event.
		/// </remarks>
		public void Cancel()
		{
			if (m_worker != null && m_worker.IsBusy)
			{
				Log.Verbose("Cancelling zone loader worker...");

				// This only raises a flag. The worker checks it between zones, so the tenant
				// lookup for the current zone still finishes.
				m_worker.CancelAsync();
			}
		}

		private void ListViewSelectedIndexChanged(object sender, EventArgs e)
		{
			OnPropertyChanged("IsZoneSelected", "SelectedIndex", "SelectedZone");
		}

		private void WorkerDoWork(object sender, DoWorkEventArgs e)
		{
			var worker = (BackgroundWorker)sender;
			// Events from any worker other than the current one are ignored.
			if (worker != m_worker) return;

			string domainName = SystemInfo.GetDomainName();
			using (ADForest forest = ADForest.CreateInstance(domainName))
			{
				IDirectoryObjectCollection objs = FindHierarchicalZones(forest);

				foreach (DirectoryObject obj in objs)
				{
					if (worker.CancellationPending)
					{
						break;
					}

					try
					{
						// Only the first tenant of the zone is kept. A null tenant list gives a
						// null CloudTenant.
						var tenants = CloudConfig.GetZoneTenant(obj);
						worker.ReportProgress(0,
							new ZoneInfo
							{
								ZoneName = (string)obj.Properties[AttributeType.Rdn],
								Location = obj.CanonicalName.Parent.ToString(),
								ZoneType = GetZoneType((string)obj.Properties[AttributeType.DisplayName]),
								Guid = new AdGuid(obj.ObjectGuid, obj.DN.Domain),
								CloudTenant = tenants == null ? null: tenants.FirstOrDefault(),
							});
					}
					catch (ObjectNotFoundException ex)
					{
						// Only this exception skips a single zone. Any other exception ends the
						// search, and it arrives as e.Error with the list left empty.
						Log.Information("Skipping zone - '{0}' because '{1}'", obj.DN, ex.Message);
					}
				}
			}

			// Reports cancellation to the completion handler. Zones reported before the cancel are
			// kept and still shown, because only Error hides them.
			e.Cancel = worker.CancellationPending;
		}

		private static IDirectoryObjectCollection FindHierarchicalZones(ADForest forest)
		{
			var filter = GetHierarchicalZoneFilter();

			Log.Information("Finding zone SCPs [Filter = '{0}']...", filter);

			// Stays true when no global catalog is set or the catalog search throws
			// ZalmevikException. The search then falls back to a subtree search of the server's
			// local naming context.
			bool search = true;
			IDirectoryObjectCollection result = null;
			if (!String.IsNullOrEmpty(forest.DefaultGlobalCatalog))
			{
				Log.Verbose("Do GC search.");
				try
				{
					result = forest.Find(filter);
					search = false;
				}
				catch (ZalmevikException ex)
				{
					// Could not find GC from SRV lookup, fall back to do lookup from DC
					Log.Error("Failed to perform GC search on the forest: {0}", ex);
				}
			}

			if (search)
			{
				Log.Information("GC not available, do DC search.");
				var namingContext = forest.GetServer(forest.ServerHostName).LocalNamingContext;
				result = namingContext.DirectoryObject.Find(SearchScope.Subtree, filter);
			}

			Log.Information("Finding zone SCPs [Filter = '{0}'] done.", filter);

			return result;
		}

		private static string GetZoneType(string displayName)
		{
			// The first two markers map to standard and the SFU marker maps to SFU. Any other
			// value maps to unknown.
			return string.Equals(displayName, CDC50_VERSION_STRING, StringComparison.OrdinalIgnoreCase) ||
					string.Equals(displayName, CDC50_RFC2307_VERSION_STRING, StringComparison.OrdinalIgnoreCase)
					? Resources.ZONE_HIERARCHICAL_STANDARD
					: string.Equals(displayName, CDC50_SFU_VERSION_STRING, StringComparison.OrdinalIgnoreCase)
					? Resources.ZONE_HIERARCHICAL_SFU
					: Resources.ZONE_UNKNOWN;
		}

		private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			var worker = (BackgroundWorker)sender;
			if (worker != m_worker) return;

			var zoneInfo = (ZoneInfo)e.UserState;
			// Entries without a Guid are dropped and never shown.
			if (zoneInfo.Guid != null)
			{
				m_zones.Add(zoneInfo);
			}
		}

		private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled)
			{
				Log.Verbose("Zone loader worker cancelled.");
			}

			// Sort the zones by the zone name
			if (m_zones.Count > 1)
			{
				m_zones.Sort((x, y) => x.ZoneName.CompareTo(y.ZoneName));
			}

			try
			{
				m_listView.BeginUpdate();
				m_listView.Items.Clear();

				// On error the list is re-enabled but stays empty.
				if (e.Error == null)
				{
					foreach (var zone in m_zones)
					{
						m_listView.Items.Add(CreateListViewItem(zone));
					}

					if (m_listView.Items.Count > 0)
					{
						// Make the first item selected by default
						m_listView.Items[0].Selected = true;
					}
				}

				m_listView.Enabled = true;
			}
			finally
			{
				m_listView.EndUpdate();
			}

			// Handlers run while IsLoading is still true.
			if (LoadCompleted != null)
			{
				LoadCompleted(this, new ZoneLoadCompletedEventArgs(e.Error));
			}

			IsLoading = false;
		}

		/// <summary>
		/// Validates if the zone is a valid hierarchical zone stored in the directory.
		/// </summary>
		/// <param name="zoneGuid">The zone's unique id.</param>
		/// <returns>True if the specified zone is still valid; false otherwise.</returns>
		public static bool IsValidHierarchicalZone(AdGuid zoneGuid)
		{
			// Opens its own forest connection on the calling thread. It returns false when the
			// object is missing or its marker does not match.
			using (ADForest forest = ADForest.CreateInstance(SystemInfo.GetDomainName()))
			using (DirectoryObject obj = forest.GetDirectoryObject(zoneGuid.Guid))
			{
				if (obj == null || !obj.IsExists)
				{
					return false;
				}

				string displayName = (string)obj.Properties[AttributeType.DisplayName];
				if (!string.Equals(displayName, CDC50_VERSION_STRING, StringComparison.OrdinalIgnoreCase) &&
					!string.Equals(displayName, CDC50_RFC2307_VERSION_STRING, StringComparison.OrdinalIgnoreCase) &&
					!string.Equals(displayName, CDC50_SFU_VERSION_STRING, StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Check if any hierarchical zone exists in the directory.
		/// </summary>
		/// <returns>True if at least one hierarchical zone found, false otherwise.</returns>
		public static bool HasHierarchicalZone()
		{
			using (ADForest forest = ADForest.CreateInstance(SystemInfo.GetDomainName()))
			{
				var objs = FindHierarchicalZones(forest);
				// This search runs synchronously. A null result counts as no zone.
				return objs != null && objs.Count > 0;
			}
		}

		private void ListViewDrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
		{
			// Always use the theme for the column header.
			e.DrawDefault = true;
		}

		private void ListViewDrawItem(object sender, DrawListViewItemEventArgs e)
		{
			var tag = e.Item.Tag as string;
			if (String.Equals(tag, LOADING_ZONE_ITEM_TAG, StringComparison.Ordinal))
			{
				// The loading zone should be centered in the list view.
				e.DrawText();
			}
			else
			{
				e.DrawDefault = true;
			}
		}

		private void ListViewDrawSubItem(object sender, DrawListViewSubItemEventArgs e)
		{
			// The placeholder is already drawn by ListViewDrawItem.
			var tag = e.Item.Tag as string;
			if (!String.Equals(tag, LOADING_ZONE_ITEM_TAG, StringComparison.Ordinal))
			{
				e.DrawDefault = true;
			}
		}

		private ListViewItem CreateLoadingItem()
		{
			var item = new ListViewItem(Resources.LOADING_ZONES);
			item.Tag = LOADING_ZONE_ITEM_TAG;
			return item;
		}

		private ListViewItem CreateListViewItem(ZoneInfo zone)
		{
			var item = new ListViewItem(zone.ZoneName);
			item.SubItems.Add(zone.Location);
			item.SubItems.Add(zone.ZoneType);
			// Index 0 of the list view's image list.
			item.ImageIndex = 0;
			item.Tag = zone.Guid;
			return item;
		}

		private void ChangeProperty<T>(ref T field, T value, params string[] propertyNames)
		{
			// Setting an equal value raises no event.
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return;
			}

			field = value;
			OnPropertyChanged(propertyNames);
		}

		private void OnPropertyChanged(params string[] propertyNames)
		{
			if (PropertyChanged != null)
			{
				foreach (var name in propertyNames)
				{
					// One event is raised per name, in the order given.
					PropertyChanged(this, new PropertyChangedEventArgs(name));
				}
			}
		}
	}
}
