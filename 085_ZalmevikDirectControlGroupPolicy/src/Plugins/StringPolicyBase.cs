/*
 * Base for policies that hold a single string value. It builds a settings page with either a
 * long-string panel or a single-line panel, followed by an explain page. The context reads
 * ValueName and, when a subclass supplies EnableValueName, a separate enable value as well. When
 * no value is set, the displayed text falls back to the "not configured" resource.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins
{
	internal abstract class StringPolicyBase : PolicyBase
	{
		protected abstract string ValueLabel { get; }
		protected abstract string ValueName { get; }
		protected abstract string ExplainText { get; }

		protected virtual string EnableValueName => "";
		protected virtual string ErrMsgEmpty => "";
		protected virtual bool ValidateRegex => false;
		protected virtual bool ValidateString(string text)
		{
			return true;
		}

		protected virtual bool IsLongString => false;

		public override IList GetPropertyPages()
		{
			PluginEnablePanel panel;
			// The long-string panel receives only the empty-value message. The regex check, the
			// stored enable value and the custom ValidateString apply only to the single-line
			// panel.
			if (IsLongString)
			{
				panel = new PluginLongStringPanel(ValueLabel)
				{
					ErrMsgEmpty = ErrMsgEmpty,
				};
			}
			else
			{
				panel = new PluginStringPanel(ValueLabel, true)
				{
					ErrMsgEmpty = ErrMsgEmpty,
					CheckValidRegex = ValidateRegex,
					IsStoreEnableValue = (!string.IsNullOrEmpty(EnableValueName)),
					ValidateString = ValidateString
				};
			}
			return new List<Zalmevik.DirectControl.GroupPolicy.API.PropertyPage>
			{
				new PluginPolicyPage(Title, SmallIcon, GetContext, panel, this),
				new PluginExplainPage(ExplainText)
			};
		}

		protected override PolicyContext GetContext(RegistryKey regKey)
		{
			if (string.IsNullOrEmpty(EnableValueName))
				return new StringPolicyContext(regKey, ValueName);
			return new StringPolicyContext(regKey, ValueName, EnableValueName);
		}

		protected override string GetEnabledValue(PolicyContext context)
		{
			var value = (string)context.GetValue(0);
			if (value == null)
				return Resources.POLICY_SETTING_NOT_CONFIGURED;
			return value.ToString(CultureInfo.CurrentUICulture);
		}

		public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
		{
			// The template uses KeyName alone, with no subkey, unlike the list base, which writes
			// KeyName\SubKeyName.
			writer.AddPolicy(Category,
				Title,
				KeyName,
				ExplainText)
				.AddStringPart(EscapeAccessKey(ValueLabel), ValueName);
		}
	}
}
