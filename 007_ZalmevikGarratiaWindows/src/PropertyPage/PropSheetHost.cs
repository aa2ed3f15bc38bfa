using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;

namespace Zalmevik.Garratia.Windows.PropertyPage
{
    /// <summary>
    /// Shows native property-sheet pages (HPROPSHEETPAGE handles) for a directory object as one
    /// modal property sheet over the owner control, opening on the start page. The forest is the
    /// connection the pages' object was read through; it stays the caller's.
    /// </summary>
    public class PropSheetHost : IDisposable
    {
        private readonly ADForest m_adForest;
        private readonly Control m_owner;

        public PropSheetHost(ADForest adForest, Control owner)
        {
            m_adForest = adForest;
            m_owner = owner;
        }

        /// <summary>
        /// Runs the sheet until the user closes it; the start page is shown first and the other
        /// pages follow in their order.
        /// </summary>
        public void Run(object adsObject, IList<IntPtr> pages, IntPtr startPage)
        {
            var sheet = new NormalPropertyPages(m_owner, string.Empty, true);
            if (pages.Contains(startPage))
            {
                sheet.AddPage(startPage);
            }
            foreach (var page in pages)
            {
                if (page != startPage)
                {
                    sheet.AddPage(page);
                }
            }
            sheet.Show();
        }

        public void Dispose()
        {
        }
    }
}
