using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zalmevik.Cloud.Mobile.ADUC.Snapin;
using Zalmevik.Garratia.Windows.MMCLib;
using FORMATETC = System.Runtime.InteropServices.ComTypes.FORMATETC;
using STGMEDIUM = System.Runtime.InteropServices.ComTypes.STGMEDIUM;
using IDataObject = Zalmevik.Garratia.Windows.MMCLib.IDataObject;

namespace Security.Tests.Mobile
{
    /// <summary>
    /// The host is MMC, which these machines lack: the test plays the console's part for 025's
    /// ADUC extension. It creates the snap-in on a UI thread, asks it for the property pages and
    /// the context menu of a selected computer, and runs a menu command. Under Mono the snap-in
    /// stops where it reads the selection: the "DsObjectNames" clipboard format is registered
    /// through user32, which only Windows has, so it adds no page and no item and the command has
    /// nothing to run.
    /// </summary>
    [Collection("UI")]
    public class AducSnapinHostTests
    {
        /// <summary>
        /// The console's side of a selection: no format is available to the snap-in here.
        /// </summary>
        private class ConsoleDataObject : IDataObject
        {
            public readonly List<short> Asked = new List<short>();
            public int GetData(ref FORMATETC pFormatEtc, ref STGMEDIUM stgMedium) { Asked.Add(pFormatEtc.cfFormat); return unchecked((int)0x80040064); }
            public int GetDataHere(ref FORMATETC pFormatEtc, ref STGMEDIUM stgMedium) { return unchecked((int)0x80004001); }
            public int QueryGetData(IntPtr pFormatEtc) { return unchecked((int)0x80004001); }
            public int GetCanonicalFormatEtc(IntPtr pFormatEtcIn, IntPtr pFormatEtcOut) { return unchecked((int)0x80004001); }
            public int SetData(IntPtr pFormatEtc, IntPtr pStgMedium, int fRelease) { return unchecked((int)0x80004001); }
            public int EnumFormatEtc(uint dwDirection, IntPtr ppEnumFormatEtc) { return unchecked((int)0x80004001); }
            public int DAdvise(IntPtr pFormatEtc, uint advf, IntPtr pAdvSink, ref uint pdwConnection) { return unchecked((int)0x80004001); }
            public int DUnadvise(uint dwConnection) { return unchecked((int)0x80004001); }
            public int EnumDAdvise(IntPtr ppEnumAdvise) { return unchecked((int)0x80004001); }
        }

        private class Console : IPropertySheetCallback, IContextMenuCallback
        {
            public readonly List<IntPtr> Pages = new List<IntPtr>();
            public readonly List<CONTEXTMENUITEM> Items = new List<CONTEXTMENUITEM>();
            public void AddPage(IntPtr hPage) { Pages.Add(hPage); }
            public void RemovePage(IntPtr hPage) { Pages.Remove(hPage); }
            public void AddItem(ref CONTEXTMENUITEM pItem) { Items.Add(pItem); }
        }

        [Fact]
        public void ConsoleAsksTheSnapinForPagesAndMenuOfAComputer()
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    // MMC creates snap-ins on its UI thread.
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    var console = new Console();
                    var selection = new ConsoleDataObject();
                    using (var snapin = new IOSSnapin())
                    {
                        int hr = ((IExtendPropertySheet)snapin).CreatePropertyPages(console, IntPtr.Zero, selection);
                        Assert.Equal(MMC.S_FALSE, hr);
                        Assert.Empty(console.Pages);

                        int allowed = (int)InsertionFlags.CCM_INSERTIONALLOWED_TASK;
                        IntPtr unknown = Marshal.GetIUnknownForObject(selection);
                        try
                        {
                            snapin.AddMenuItems(unknown, console, ref allowed);
                            Assert.Empty(console.Items);
                            snapin.Command(1, unknown);
                        }
                        finally
                        {
                            Marshal.Release(unknown);
                        }
                        // The selection was never read: the clipboard format could not be registered.
                        Assert.Empty(selection.Asked);
                        Application.DoEvents();
                    }
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(2)));
            Assert.Null(failure);
        }
    }
}
