using System;
using System.Linq;
using System.Reflection;

namespace Zalmevik.Cloud.Mobile
{
    public partial class AboutDialog : Zalmevik.Garratia.Windows.BaseForm
    {
        /// <summary>
        /// Keeps the texts applied from the designer resources, since no metadata is read here.
        /// </summary>
        public AboutDialog()
        {
            InitializeComponent();
        }

        public AboutDialog(string title)
        {
            InitializeComponent();

            this.Text = Resx.FormatString(() => Properties.Resources.TITLE_ABOUT, title);

            Assembly assembly = Assembly.GetExecutingAssembly();
            Version version = assembly.GetName().Version;

            // Get the friendly product name, which might have spaces, from the AssemblyProduct attribute.
            m_productName.Text = GetAssemblyAttribute<System.Reflection.AssemblyProductAttribute>(assembly, a => a.Product);

            m_version.Text = Resx.FormatString(() => Properties.Resources.ABOUT_VERSION, version.Major, version.Minor, version.Build, version.Revision);
            m_copyright.Text = GetAssemblyAttribute<System.Reflection.AssemblyCopyrightAttribute>(assembly, a => a.Copyright);
            m_companyName.Text = GetAssemblyAttribute<System.Reflection.AssemblyCompanyAttribute>(assembly, a => a.Company);
        }

        /// <summary>
        /// Projects the first T attribute found on the assembly through returnFunc, or returns an
        /// empty string when none exists, so a missing attribute blanks its label instead of
        /// throwing.
        /// </summary>
        private string GetAssemblyAttribute<T>(Assembly assembly, Func<T, string> returnFunc)
        {
            var attributes = assembly.GetCustomAttributes(typeof(T), false).OfType<T>();
            if (attributes.Any())
            {
                return returnFunc(attributes.First());
            }
            else
            {
                return "";
            }
        }
    }
}
