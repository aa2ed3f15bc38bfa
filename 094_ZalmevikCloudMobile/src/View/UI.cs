/*
 * Creates wizards and wizard pages by first trying a branded variant of each requested type, found
 * by name, and falling back to the type itself. It then applies icons, banners and layout
 * positions from the resources. Also supplies SetValue extensions for common controls that assign
 * a value only when it differs from the current one.
 */
using System;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.Cloud.Mobile.Properties;
using Zalmevik.Cloud.Mobile.View.SetupWizardPage;

namespace Zalmevik.Cloud.Mobile.View
{
    internal static class UI
    {
        public const string ASSEMBLY_TITLE = "Zalmevik Connector Configuration";
        private const string CLASS_NAME_FORMAT = "{0}Zalmevik.{1}";

        public static T CreateWizard<T>() where T : Wizard
        {
            return CreateBrandedObject<T>(wizard =>
            {
                wizard.Icon = Resources.Logo;
                wizard.Text = Resources.SETUP_WIZARD_TITLE;
                return wizard;
            });
        }

        /// <summary>
        /// For a type that is not a WizardPage, the cast gives null, BrandingWizardPage returns it
        /// unchanged, and this method returns null.
        /// </summary>
        public static WizardPage CreateWizardPage(Type type)
        {
            return CreateBrandedObject<WizardPage>(type, obj =>
            {
                return BrandingWizardPage(obj as WizardPage);
            });
        }

        public static T CreateWizardPage<T>() where T : WizardPage
        {
            // BrandingWizardPage returns the same instance it receives, so the cast back to T only
            // restores the static type.
            return CreateBrandedObject<T>(page => BrandingWizardPage(page) as T);
        }

        public static void SetValue(this CheckBox checkbox, bool value)
        {
            if (checkbox.Checked != value)
            {
                checkbox.Checked = value;
            }
        }

        public static void SetValue(this TextBox textbox, string value)
        {
            // Ordinal comparison means a change in letter case alone still causes an assignment.
            if (!StringComparer.Ordinal.Equals(textbox.Text, value))
            {
                textbox.Text = value;
            }
        }

        public static void SetValue(this Label label, string value)
        {
            if (!StringComparer.Ordinal.Equals(label.Text, value))
            {
                label.Text = value;
            }
        }

        public static void SetValue(this ProgressBar progressBar, int value)
        {
            var progressbarValue = value;
            // Assigning a Value outside Minimum to Maximum throws ArgumentOutOfRangeException, so
            // the value is clamped first: with a range of 0 to 100, 150 becomes 100 and -5 becomes
            // 0.
            if (progressbarValue > progressBar.Maximum)
            {
                progressbarValue = progressBar.Maximum;
            }
            if (progressbarValue < progressBar.Minimum)
            {
                progressbarValue = progressBar.Minimum;
            }
            if (progressBar.Value != progressbarValue)
            {
                progressBar.Value = progressbarValue;
            }
        }

        public static void SetValue(this NumericUpDown numBox, decimal value)
        {
            if (numBox.Value != value)
            {
                numBox.Value = value;
            }
        }

        public static void SetValue(this RadioButton radioBtn, bool value)
        {
            if (radioBtn.Checked != value)
            {
                radioBtn.Checked = value;
            }
        }


        /// <summary>
        /// Resolves to this class's namespace, Zalmevik.Cloud.Mobile.View; only types under it are
        /// candidates for a branded variant.
        /// </summary>
        private static readonly Lazy<string> g_brandableNamespaceRoot = new Lazy<string>(() => typeof(UI).Namespace);

        /// <summary>
        /// Type.GetType with a bare name searches only the calling assembly and the core library,
        /// and it returns null instead of throwing when nothing matches. The fallback instance
        /// needs a public parameterless constructor. Without postCreateFunc the result is cast with
        /// as, giving null if it is not a T.
        /// </summary>
        private static T CreateBrandedObject<T>(Type type, Func<object, T> postCreateFunc = null) where T : class
        {
            object brandObj = null; // If the type name starts with the root namespace.
            if (type.FullName.StartsWith(g_brandableNamespaceRoot.Value + ".", StringComparison.Ordinal))
            {
                // Example: root is Zalmevik.Cloud.Mobile.View, so
                // Zalmevik.Cloud.Mobile.View.SetupWizardPage.X maps to
                // Zalmevik.Cloud.Mobile.ViewZalmevik.SetupWizardPage.X.
                var brandableClassTypeName = String.Format(CLASS_NAME_FORMAT, g_brandableNamespaceRoot.Value, type.FullName.Substring(g_brandableNamespaceRoot.Value.Length + 1));
                var brandableClassType = Type.GetType(brandableClassTypeName, false);
                var brandableClassObj = brandableClassType == null ? null : Activator.CreateInstance(brandableClassType);
                if (brandableClassObj != null)
                {
                    brandObj = brandableClassObj;
                }
            }
            brandObj = brandObj ?? Activator.CreateInstance(type);
            if (postCreateFunc != null)
            {
                return postCreateFunc(brandObj);
            }
            return brandObj as T;
        }

        private static T CreateBrandedObject<T>(Func<T, T> postCreateFunc = null) where T : class
        {
            // The created object is passed on through as T, so a branded class that does not
            // derive from T reaches the callback as null.
            return CreateBrandedObject<T>(typeof(T), obj => postCreateFunc(obj as T));
        }

        private static WizardPage BrandingWizardPage(WizardPage page)
        {
            // PageBase is tested first; a page that is neither PageBase nor LeftBannerPage comes
            // back without branding.
            if (page is PageBase)
            {
                var basePage = page as PageBase;
                basePage.BannerTextColor = Resources.BannerTextColor;
                basePage.BannerImage = Resources.Banner;
                basePage.TitleLocation = Resources.WizardTitleLocation;
                basePage.DescriptionLocation = Resources.WizardDescLocation;
                return page;
            }
            if (page is LeftBannerPage)
            {
                var leftPage = page as LeftBannerPage;
                leftPage.BannerImage = Resources.SidePanel;
                return page;
            }
            return page;
        }
    }
}
