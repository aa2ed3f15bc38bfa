/*
 * Supplies a shared base for policies whose setting is a file, driven by four abstract members
 * that subclasses fill in. GetPropertyPages pairs a settings page with an explanation page. The
 * settings page is fed by GetContext and a file panel of ContextType. GetContext reads ContextKey
 * together with the file name and size values. GetEnabledValue shows the stored value or a
 * not-configured text, and WritePolicyTemplate emits a single string part.
 */
using System.Collections;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Properties = Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins
{
	abstract class FilePolicyBase : PolicyBase
	{
		protected abstract string ContextKey { get; }
		protected abstract string FileNameKey { get; }
		protected abstract string FileSizeKey { get; }
		protected abstract string ExplainText { get; }

        /// <summary>
        /// Plain text unless a subclass overrides it; the value is handed to the file panel built
        /// on the settings page.
        /// </summary>
        protected virtual FileType ContextType { get { return FileType.PlainText; } }
		public override IList GetPropertyPages()
		{
			return new List<API.PropertyPage>() {
				new PluginPolicyPage(this.Title, this.SmallIcon, GetContext, 
                                     new PluginFilePanel(ContextType), this),
				new PluginExplainPage(this.ExplainText)
			};
		}

		protected override PolicyContext GetContext(RegistryKey regKey)
		{
			return new StringPolicyContext(regKey, ContextKey, new string[] { FileNameKey, FileSizeKey });
		}

		protected override string GetEnabledValue(PolicyContext context)
		{
			string result = (string)context.GetValue(1);
			// A null at index 1 means nothing is stored, so the not-configured resource text is
			// shown instead.
			return (null == result) ? Properties.Resources.POLICY_SETTING_NOT_CONFIGURED : result;
		}

		public override void WritePolicyTemplate(API.IPolicyTemplateCreator writer)
		{
			// Only FileNameKey becomes a template part; FileSizeKey is read into the context but
			// is not added here.
			writer.AddPolicy(this.Category, Title, KeyName, ExplainText, null).AddStringPart(Title, FileNameKey, null);
		}
	}
}
