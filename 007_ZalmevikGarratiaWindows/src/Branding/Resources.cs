/*
 * Exposes branding text, bitmaps and a colour as static properties, each looked up by key on every
 * read from one shared ResourceManager in the current thread's culture. The string getters pass
 * the stored value through, while the image and colour getters cast the stored object, so a
 * resource of another type makes the cast throw.
 */
using System.Drawing;
using System.Resources;
using System.Threading;

namespace Zalmevik.Garratia.Windows.Branding
{
	/// <summary>
	/// Branding strings, images and colours, read from the Zalmevik.Resources resources for the
	/// current thread's culture.
	/// </summary>
	public class Resources
    {
        /// <summary>
        /// Shared by every property and created at first use by GetResourceManager.
        /// </summary>
        static ResourceManager m_gResourceManager;

        static ResourceManager GetResourceManager()
        {
			if( m_gResourceManager == null )
				m_gResourceManager = new ResourceManager("Zalmevik.Resources", typeof(Resources).Assembly);
            return m_gResourceManager;
        }

		static string GetString(string name)
		{
			// The culture is read on each call, so a culture change takes effect at the next
			// property read.
			return GetResourceManager().GetString(name, Thread.CurrentThread.CurrentCulture);
		}

		static object GetObject(string name)
		{
			return GetResourceManager().GetObject(name, Thread.CurrentThread.CurrentCulture);
		}

		public static string CompanyFullName
		{
			get
			{
				return GetString("CompanyFullName");
			}
		}
		public static string CompanyName
		{
			get
			{
				return GetString("CompanyName");
			}
		}
		public static string CompanyUrl
		{
			get
			{
				return GetString("CompanyUrl");
			}
		}
		public static string DirectControl
		{
			get
			{
				return GetString("DirectControl");
			}
		}
		public static string DirectManage
		{
			get
			{
				return GetString("DirectManage");
			}
		}
		public static string SupportMail
		{
			get
			{
				return GetString("SupportMail");
			}
		}
		public static Bitmap WizardPageTopBannerBitmap
		{
			get
			{
				return (Bitmap)GetObject("WizardPageTopBanner");
			}
		}
		public static Bitmap WizardWelcomePageBannerBitmap
		{
			get
			{
				return (Bitmap)GetObject("WizardWelcomePageBanner");
			}
		}
		public static Color WizardPageTopBannerFontColor
		{
			get
			{
				// Color is a value type, so a missing resource (null) throws here instead of
				// giving an empty colour.
				return (Color)GetObject("WizardPageTopBannerFontColor");
			}
		}
	};
}
