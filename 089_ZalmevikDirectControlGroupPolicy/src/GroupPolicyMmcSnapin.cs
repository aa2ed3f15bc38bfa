/*
 * Hosts a namespace-extension snap-in under the Group Policy editor's computer and user
 * configuration nodes. When MMC sends an expand notification with an IGPEInformation data object,
 * Notify reads the parent node's type GUID through the CCF_NODETYPE clipboard format. On first use
 * it builds one shared GpeInformation and one Loader, then attaches a GPNode for the matching
 * section. Property dialogs belong to those GPNode instances: LaunchPropertyPage opens them, and
 * their SwitchProperties event moves them between neighbouring policy items. The constructor wires
 * up assembly resolution, exception and help handlers, creates the per-session mutex and fills the
 * image list before it sets the root node.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security;

using Zalmevik.Garratia.Windows.MMCLib;

using Microsoft.Win32;

using Zalmevik.DirectControl.Interface;
using Zalmevik.DirectControl.Util;
using Zalmevik.DirectControl.Util.UI;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI;
using Zalmevik.DirectControl.MMC;

using Mutex = System.Threading.Mutex;
using RegistryKey = Microsoft.Win32.RegistryKey;
using Registry = Microsoft.Win32.Registry;
using Icon = System.Drawing.Icon;
using Trace = Zalmevik.DirectControl.Util.Trace;
using Help = Zalmevik.DirectControl.Util.Help;
using ImageList = Zalmevik.Garratia.Windows.MMCLib.ImageList;
using IDataObject = Zalmevik.Garratia.Windows.MMCLib.IDataObject;
using DataObject = Zalmevik.Garratia.Windows.MMCLib.DataObject;
using FORMATETC = System.Runtime.InteropServices.ComTypes.FORMATETC;
using STGMEDIUM = System.Runtime.InteropServices.ComTypes.STGMEDIUM;
using PropertyPages = Zalmevik.DirectControl.GroupPolicy.UI.PropertyPages;
using BasePage = Zalmevik.DirectControl.GroupPolicy.UI.BasePage;

namespace Zalmevik.DirectControl.GroupPolicy.MMC
{
  /// <summary>
  /// Summary description for GroupPolicyMmcSnapin.
  /// </summary>
  [SnapinAttribute("Zalmevik Cloud Management Group Policy Settings", "Zalmevik Corporation", "1.0", false)]
  [SnapinType("NameSpace", new string[] { }, new string[] {"8FC0B739-A0E1-11D1-A7D3-0000F87571E3", // Computer Config
      "D37CB93E-0DDC-4204-AA04-C3D70B01A7D8", // Computer Config, GPME
      "8FC0B73B-A0E1-11D1-A7D3-0000F87571E3", // User Config
      "BEEE20C8-27BD-47e3-B315-4837E11C5B1A" })] // User Config, GPME
  [ProgId("Zalmevik.Cloud.MMCSnapin.GroupPolicy")]
	[ComVisible(true)]
  [Guid("8A4701CC-426E-4B78-86EA-11E79CAEF76A")]
	public class GroupPolicyMmcSnapin : SnapinBase
	{
		#region CONSTANTS

		// Same value as the Guid attribute on the class.
		private const string GUID = "8A4701CC-426E-4B78-86EA-11E79CAEF76A";
		// Same value as the ProgId attribute on the class.
		private const string PROG_ID = "Zalmevik.Cloud.MMCSnapin.GroupPolicy";

		private const int MAX_LEN = 256;

    #endregion

    #region enums

    // Local copy of the COM aspect values; GetParentNode casts CONTENT to the ComTypes enum when
    // it builds its FORMATETC.
    public enum DVASPECT
    {
      CONTENT      =  1,
      THUMBNAIL    =  2,
      ICON         =  4,
      DOCPRINT     =  8
    }

    public enum LargeImages
    {
      /// <summary>
      /// Large icons follow the four small ones in InitImages, so the first large icon gets index
      /// 4.
      /// </summary>
      Policy   = 4,
      Category = 5,
      Zalmevik = 6,
    }

    public enum SmallImages
    {
      Policy   = 0,
      Category = 1,
      CategoryOpen = 2,
      Zalmevik = 3,
      /// <summary>
      /// The disconnected icon is the eighth image added, so its index is 7, after the three large
      /// icons at 4 to 6; the loading icon follows at 8.
      /// </summary>
      ZalmevikDisabled = 7,
      ZalmevikLoading = 8,
    }

    // Indexes of the images InitImages adds, in that order.
    public enum ImageIndex
    {
      /// <summary>
      /// Each value must match the position at which InitImages adds the icon; reordering the Add
      /// calls without updating these shifts every icon.
      /// </summary>
      Policy            = SmallImages.Policy,
      CategoryClosed    = SmallImages.Category,
      CategoryOpen      = SmallImages.CategoryOpen,
      Setting           = SmallImages.Zalmevik,
      PolicyLargeIcon   = LargeImages.Policy,
      CategoryLargeIcon = LargeImages.Category,
      SettingLargeIcon  = LargeImages.Zalmevik,
    }

    // Local copy of the COM storage medium values; only HGLOBAL is used, for both the request
    // format and the medium.
    public enum TYMED
    {
      NULL      =  0,
      HGLOBAL   =  1,
      FILE      =  2,
      ISTREAM   =  4,
      ISTORAGE  =  8,
      GDI       = 16,
      MFPICT    = 32,
      ENHMF     = 64
    }
    #endregion

		#region GUIDS

		public const string COMPUTER_CONFIG_GUID		= "8FC0B739-A0E1-11D1-A7D3-0000F87571E3";
		public const String USER_CONFIG_GUID			= "8FC0B73B-A0E1-11D1-A7D3-0000F87571E3";
    public const string COMPUTER_CONFIG_GUID_GPME = "D37CB93E-0DDC-4204-AA04-C3D70B01A7D8";
    public const String USER_CONFIG_GUID_GPME     = "BEEE20C8-27BD-47e3-B315-4837E11C5B1A";
		// Notify and CreateSettingsNode compare the parent node's type GUID against these,
		// treating the plain and GPME variants of each section alike.
		public static readonly Guid COMPUTER_CONFIGURATION  = new Guid(COMPUTER_CONFIG_GUID);
		public static readonly Guid USER_CONFIGURATION			= new Guid(USER_CONFIG_GUID);
    public static readonly Guid COMPUTER_CONFIGURATION_GPME = new Guid(COMPUTER_CONFIG_GUID_GPME);
    public static readonly Guid USER_CONFIGURATION_GPME     = new Guid(USER_CONFIG_GUID_GPME);
		#endregion

		#region Fields

    private ImageList m_images = null;
    // Maps a requested assembly's full name to the Assembly that CurrentDomain_AssemblyResolve
    // loaded, so each name is found on disk at most once while the load succeeds.
    private Hashtable m_assemblyCache = new Hashtable();

    // Created on the first expansion from the GPO file system path and then shared by the machine
    // and user nodes.
    private Loader m_loader = null;

    private GPNode m_userNode = null;
    private GPNode m_machineNode = null;

    // Opened or created in the constructor with initiallyOwned false, so the snap-in never holds
    // it.
    private Mutex m_mutex = null;

    // Built from the first IGPEInformation seen and reused for every later expansion.
    private GpeInformation m_gpe = null;

		#endregion

		#region Properties


    internal ImageList ImageList
    {
      get { return m_images; }
    }

    internal Loader Loader
    {
      get { return m_loader; }
    }

		#endregion

		#region Constructor
		public GroupPolicyMmcSnapin()
		{
			// Add a handler to listen for if any unhandled exceptions are thrown
			AppDomain.CurrentDomain.AssemblyResolve +=new ResolveEventHandler(this.CurrentDomain_AssemblyResolve);
      // These handlers are attached before anything else in the constructor runs.
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(this.CurrentDomain_UnhandledException);
			Application.ThreadException += new ThreadExceptionEventHandler(this.Application_ThreadException);

      HelpRequested += new HelpEventHandler(HelpRequestedHandler);

			Trace.Information ("Initializing Zalmevik DirectControl Group Policy Settings Snapin..."); // suppressing localization

      bool createdNew;
      int sessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId;
      // The name combines a global prefix with the process's session id, so every snap-in instance
      // in the same session opens the same mutex.
      m_mutex = new Mutex(false, "Global\\Zalmevik_Cloud_Management_Suite$_" + sessionId, out createdNew);

			// Init image list to store icons with
			InitImages();

			// Set the root node on the snap-in
			RootNode = new BaseNode(this, string.Empty);			
		}

    protected override void Dispose(bool disposing)
    {
      // GC.KeepAlive keeps the mutex reachable until this point of disposal; nothing here closes
      // or releases it.
      if (disposing && (null != m_mutex))
      {
        GC.KeepAlive(m_mutex);
        Trace.Information("Expiring mutex");
      }
      base.Dispose(disposing);
    }

		#endregion

    #region Private helpers

    private static int GpWriteFlag
    {
      get
      {
        // The machine-wide value wins, and the per-user value is read only when the machine key or
        // value is absent. Example: no machine value and a user value of 1 gives 1, and neither
        // value gives 0.
        int? gpWrite = GetRegistryValue(Registry.LocalMachine, @"Software\Zalmevik\Cloud", "GPWrite");
        if (!gpWrite.HasValue)
        {
          gpWrite = GetRegistryValue(Registry.CurrentUser, @"Software\Zalmevik\Cloud", "GPWrite");
        }
        return gpWrite ?? 0;
      }
    }

    private static int? GetRegistryValue(RegistryKey baseKey, string keyname, string valuename)
    {
      int? value = null;

      using (RegistryKey key = baseKey.OpenSubKey(keyname))
      {
        if (key != null)
        {
          object valueval = key.GetValue(valuename);
          // Only values that come back as int are accepted; a value stored as a string or any
          // other type counts as absent.
          if (valueval is int)
          {
            value = (int)valueval;
          }
        }
      }

      return value;
    }

    #endregion

    #region MMC implementations
    public override int Notify(IDataObject lpDataObject, uint aevent, IntPtr arg, IntPtr param)
    {
      MMCN_Notify notify_msg = (MMCN_Notify)aevent;

      Zalmevik.DirectControl.Util.Trace.Information("Group Policy Extension Snapin notify - " + notify_msg.ToString()); // suppressing localization

      try
      {
        // Only data objects from the Group Policy editor are handled here; any other object goes
        // straight to the base class.
        if (lpDataObject is IGPEInformation)
        {
          IGPEInformation pGpeInfo = (IGPEInformation)lpDataObject;
          BaseNode node = null;

          IntPtr hscope_item = param;

          if (notify_msg == MMCN_Notify.EXPANDSYNC)
          {
            // A non-zero arg means the node is expanding. The parent's GUID is read and settings
            // nodes are added under it.
            if (arg != IntPtr.Zero)
            {
              node = GetParentNode(lpDataObject, hscope_item);

              // GetParentNode leaves Guid.Empty when the node type could not be read, and then
              // nothing is added.
              if (node.Guid != Guid.Empty)
              {
                try
                {
                  if (null == m_gpe)
                  {
                    m_gpe = new GpeInformation(pGpeInfo, GpWriteFlag);
                  }
                  CreateSettingsNode(node, m_gpe);
                }
                catch (ApplicationException ex)
                {
                  // A load failure is rethrown with a section-specific message. For any other GUID
                  // the exception is dropped and the notification goes on to the base class.
                  if ((node.Guid == COMPUTER_CONFIGURATION) || (node.Guid == COMPUTER_CONFIGURATION_GPME))
                  {
                    throw new ApplicationException(Strings.Get("ErrorLoadComputerPolicy", ex.Message));
                  }
                  else if ((node.Guid == USER_CONFIGURATION) || (node.Guid == USER_CONFIGURATION_GPME))
                  {
                    throw new ApplicationException(Strings.Get("ErrorLoadUserPolicy", ex.Message));
                  }
                }
              }
            }
            else
            {
              // A zero arg means collapse: the node already created for this scope item is looked
              // up instead.
              node = FindNodeByHScope(hscope_item);
            }
          }
          // For notifications other than EXPANDSYNC, node is still null when it is wrapped here.
          lpDataObject = new DataObject(node);
        }
      }
      catch(Exception ex)
      {
				// The exception is reported to the user and then rethrown, so MMC still sees the
				// failure.
				CustomExceptionHandler.OnThreadException(this, new System.Threading.ThreadExceptionEventArgs( ex ));
				throw;
      }

      // Let base class have a go
      return base.Notify(lpDataObject, aevent, arg, param);
    }

		#endregion

		#region Private helpers

		private void InitImages()
		{
			this.m_images = new ImageList();
			this.m_images.Add("Zalmevik.DirectControl.GroupPolicy.MMC.images.policy.ico");
			this.m_images.Add("Zalmevik.DirectControl.GroupPolicy.MMC.images.category.ico");
			this.m_images.Add("Zalmevik.DirectControl.GroupPolicy.MMC.images.categoryopen.ico");
			this.m_images.Add(Branding.Resources.SettingIcon16);
			this.m_images.Add("Zalmevik.DirectControl.GroupPolicy.MMC.images.policy32.ico");
			this.m_images.Add("Zalmevik.DirectControl.GroupPolicy.MMC.images.category32.ico");
			this.m_images.Add(Branding.Resources.SettingIcon32);
			this.m_images.Add(Branding.Resources.SettingIconDisconnect);
      this.m_images.Add(Branding.Resources.SettingIconLoading);

      // Each loaded icon is also registered with the snap-in in the same order, which keeps the
      // indexes equal to the ImageIndex values.
      for (int i = 0; i < this.m_images.Count; i++)
      {
        this.AddImage(Icon.FromHandle(this.m_images.GetIconHandle(i)));
      }
		}

    private BaseNode GetParentNode(IDataObject lpDataObject, IntPtr hScopeItem)
    {
      // A fresh placeholder node that stands for the scope item being expanded; its Guid stays
      // empty unless the read below succeeds.
      BaseNode parentNode = new BaseNode(this, string.Empty);
      parentNode.HScopeItem = hScopeItem;
      parentNode.Guid = Guid.Empty;
      parentNode.ResultPaneImages = ImageList;

      FORMATETC etc;
      etc = new FORMATETC();
      // The registered format id is narrowed to short because FORMATETC stores it that way.
      ushort format = RegisterClipboardFormat("CCF_NODETYPE");
      etc.cfFormat = (short)format;
      etc.ptd = IntPtr.Zero;
      etc.dwAspect = (System.Runtime.InteropServices.ComTypes.DVASPECT)DVASPECT.CONTENT;
      etc.lindex = -1;
      etc.tymed = (System.Runtime.InteropServices.ComTypes.TYMED)TYMED.HGLOBAL;

      STGMEDIUM medium = new STGMEDIUM();
      medium.tymed = (System.Runtime.InteropServices.ComTypes.TYMED)TYMED.HGLOBAL;
      // The buffer is exactly the size of a Guid, and GetDataHere writes the node type into it;
      // the finally block frees it on both success and failure.
      IntPtr ptrGuid = Marshal.AllocHGlobal(Marshal.SizeOf(Guid));

      try
      {
        medium.unionmember = ptrGuid;

        lpDataObject.GetDataHere(ref etc, ref medium);

        Guid g = (Guid)Marshal.PtrToStructure(ptrGuid, typeof(Guid));
        parentNode.Guid = g;
      }
      catch (Exception ex)
      {
        // A failed read is reported but not thrown, so Notify sees Guid.Empty and skips the node.
        Trace.Error("Failed to get node type guid in gp snapin", ex);
        CustomExceptionHandler.OnThreadException(this, new ThreadExceptionEventArgs(ex));
      }
      finally
      {
        Marshal.FreeHGlobal(ptrGuid);
      }
      return parentNode;
    }

    private void CreateSettingsNode(BaseNode node, GpeInformation gpe)
    {
      // The loader reads policies once, from the path returned for index 0. Later expansions, and
      // the other section, reuse the same data.
      if (null == m_loader)
      {
        string filesyspath = gpe.GetFileSysPath(0);
        m_loader = new Loader(filesyspath);
        m_loader.Load();
      }

      if (((node.Guid == COMPUTER_CONFIGURATION) || (node.Guid == COMPUTER_CONFIGURATION_GPME)))
      {
        // The machine node is added on every matching expansion, and the field keeps the latest
        // one.
        m_machineNode = new GPNode(this, gpe, GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE, m_loader.Machine);
        node.AddChild(m_machineNode);
        m_machineNode.PropertyPages.SwitchProperties += new SwitchPropertiesEventHandler(PropertyPages_SwitchProperties);
      }
      else if(node.Guid == USER_CONFIGURATION || (node.Guid == USER_CONFIGURATION_GPME))      
      {
        // The user node is added only when the loaded user section has at least one policy or
        // subcategory; otherwise m_userNode stays as it was.
        if (m_loader.User.Policies.Count == 0 && m_loader.User.SubCategories.Count == 0)
        {
          return;
        }
        m_userNode = new GPNode(this, gpe, GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_USER, m_loader.User);
        node.AddChild(m_userNode);
        m_userNode.PropertyPages.SwitchProperties += new SwitchPropertiesEventHandler(PropertyPages_SwitchProperties);
      }
		}

		#endregion

    internal void ReloadPolicies()
    {
      if (null != m_machineNode)
      {
        // Open dialogs are closed before the reload so they do not keep showing items from the old
        // policy data.
        if (m_machineNode.PropertyPages.Showing)
        {
          m_machineNode.PropertyPages.Close();
        }
      }

      if (null != m_userNode)
      {
        if (m_userNode.PropertyPages.Showing)
        {
          m_userNode.PropertyPages.Close();
        }
      }
      
      Loader.Reload();

      // Nodes are refreshed only after Reload, so they rebuild from the new data.
      if (null != m_userNode)
      {
        m_userNode.OnRefresh();
      }

      if (null != m_machineNode)
      {
        m_machineNode.OnRefresh();
      }

      return;
    }

    internal bool SwitchPropertyPage(CategoryNode node, CategoryNode.PolicyItem policyItem)
    {
      PropertyPages currentDlg = null;
      
      // Any section other than machine uses the user node's dialog.
      if (policyItem.Section == GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE)
      {
        currentDlg = m_machineNode.PropertyPages;
      }
      else
      {
        currentDlg = m_userNode.PropertyPages;
      }

      // only switch page if it's the same page as the
      //  dialog and its a different item.
      if (currentDlg.Showing)
      {
        // The dialog moves only when the target differs by scope node or by item cookie, and only
        // after its current pages apply successfully. In every other case it returns false and the
        // caller leaves the selection alone.
        if ((currentDlg.NodeId != node.HScopeItem) || (currentDlg.ItemId != policyItem.Cookie))
        {
          if(currentDlg.PerformApply())        
          {
            List<BasePage> newPages = policyItem.GetPropertyPages();
            // A missing PropertiesTitle falls back to a localized title built from the item's
            // name.
            currentDlg.Title = policyItem.PropertiesTitle ?? Strings.Get("TitleProperties", policyItem.Name);
            currentDlg.NodeId = node.HScopeItem;
            currentDlg.ItemId = policyItem.Cookie;
            currentDlg.UpdatePages(newPages);
            UpdateNextPreviousButtons(node, policyItem, currentDlg);
            return true;
          }
        }
      }
      return false;
    }

    private void UpdateNextPreviousButtons(CategoryNode node, CategoryNode.PolicyItem policyItem, PropertyPages propertyPages)
    {
      // Each button is enabled only when the category node has an item in that direction, so the
      // first item gets Previous disabled and the last gets Next disabled.
      bool enableNext=false, enablePrevious=false;
      if(node.GetNextItem(policyItem) != null)
        enableNext = true;
      if(node.GetPreviousItem(policyItem) != null)
        enablePrevious = true;
      propertyPages.EnableNextPreviousButtons(enableNext, enablePrevious);

    }

    internal void LaunchPropertyPage(CategoryNode node, CategoryNode.PolicyItem policyItem)
    {
      PropertyPages dlg = null;
      if(policyItem.Section == GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE)
      {
        dlg = m_machineNode.PropertyPages;
      }
      else
      {
        dlg = m_userNode.PropertyPages;
      }

      // When the section's dialog is already open, it is brought forward as it is; the requested
      // item is not loaded into it.
      if (dlg.Showing)
      {
        dlg.Activate();
        return;
      }

      List<BasePage> pages = policyItem.GetPropertyPages();

      dlg.Title = policyItem.PropertiesTitle ?? Strings.Get("TitleProperties", policyItem.Name);
      dlg.NodeId = node.HScopeItem;
      dlg.ItemId = policyItem.Cookie;

      // Pages are added in the order the policy item returns them.
      foreach (Zalmevik.DirectControl.GroupPolicy.UI.BasePage page in pages)
      {
        dlg.AddPage(page);
      }

      UpdateNextPreviousButtons(node, policyItem, dlg);

      dlg.Show();
    }


    private void PropertyPages_SwitchProperties(object sender, bool next)
    {
      PropertyPages pages = sender as PropertyPages;
      // The dialog's NodeId and ItemId, set when it was opened or switched, identify the category
      // node and the current item.
      CategoryNode node = FindNodeByHScope(pages.NodeId) as CategoryNode;
      CategoryNode.PolicyItem resultItem = node.GetResultItem(pages.ItemId) as CategoryNode.PolicyItem;

      CategoryNode.PolicyItem newResultItem = null;
      if (next)
      {
        newResultItem = node.GetNextItem(resultItem);
      }
      else
      {
        newResultItem = node.GetPreviousItem(resultItem);
      }

      // BUG: 36126 - handle null result item.
      if (null != newResultItem)
      {
        // The result pane selection follows the dialog only when the switch really happened.
        if (SwitchPropertyPage(node, newResultItem))
        {
          node.ResultSelect(newResultItem);
        }
      }
      return;
    }
    #region Help
    private void HelpRequestedHandler(object sender, HelpEventArgs hlpevent)
    {
      // Opens a fixed help topic whenever the snap-in raises HelpRequested.
      Help.ShowHelp(this, "adm_ManagingGroupPolicy.html");
    }

    #endregion

		#region Exception Handling

		private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			CustomExceptionHandler.OnThreadException(sender, new ThreadExceptionEventArgs(e.Exception));
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// ExceptionObject is not always an Exception; in that case the handler receives null.
			CustomExceptionHandler.OnThreadException(sender, new ThreadExceptionEventArgs(e.ExceptionObject as Exception));
		}

    private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
    {
      Assembly asm = null;

      // A cached hit returns at once. Failed lookups are not cached, so they are searched again on
      // the next request.
      if (m_assemblyCache.ContainsKey(args.Name))
      {
        asm = m_assemblyCache[args.Name] as Assembly;
        return asm;
      }

      try
      {
        // Load the assembly from the same dir as the snapin code.  This will happen if the AddIn is a comcatalogged in dll.
        string tempPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        // The simple name is everything before the first comma of the full name. A name without a
        // comma makes Substring throw, the catch below swallows it, and null is returned.
        string dllName = args.Name.Substring(0, args.Name.IndexOf(',')) + ".dll";
        string dllPath = System.IO.Path.Combine(tempPath, dllName);

        if (System.IO.File.Exists(dllPath))
        {
          asm = Assembly.LoadFrom(dllPath);
          m_assemblyCache[args.Name] = asm;
        }

        // Load the assembly from the policy dir.  This should only happen in cases where there is not a clean uninstall of a previous binary.
        if (null != m_loader && !string.IsNullOrEmpty(m_loader.PolicyPath))
        {
          // The policy path is searched only after the loader exists. When both folders contain
          // the DLL, this later copy replaces the first in the cache and is the one returned.
          tempPath = m_loader.PolicyPath;
          dllName = args.Name.Substring(0, args.Name.IndexOf(',')) + ".dll";
          dllPath = System.IO.Path.Combine(tempPath, dllName);

          if (System.IO.File.Exists(dllPath))
          {
            asm = Assembly.LoadFrom(dllPath);
            m_assemblyCache[args.Name] = asm;
          }
        }

      }
      catch (Exception)
      {
      }

      // Returns null when neither folder has the DLL, which lets the runtime report the load
      // failure.
      return asm;
    }

    #endregion

	}
}
