/*
 * Builds a property page that shows a designer-laid-out error message, and can only be created
 * through CreatePage.
 */
using System.Windows.Forms;
using Zalmevik.Garratia.Windows.PropertyPage;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages
{
    public partial class DirectoryEntryErrorPage : PropertyPage
    {
        public static DirectoryEntryErrorPage CreatePage(string title)
        {
            return new DirectoryEntryErrorPage(title);
        }

        private DirectoryEntryErrorPage(string title)
        {
            InitializeComponent();
            // This runs after InitializeComponent, which sets Title to "Error Page", so the
            // caller's title replaces that default.
            Title = title;
        }
    }
}
