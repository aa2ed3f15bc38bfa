using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;
using MessageBox = Zalmevik.DirectControl.Util.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    /// <summary>
    /// Encrypted fields will have the format in the implementing class as:
    ///    <Value-Id>:<Encrypted-Encoded-Data>
    /// </summary>
    public class PluginWiFiApPanel : PluginEnablePanel
    {
        private const char VALUE_NAME_SEPARATOR = ':';
        private const char VALUES_SEPARATOR = ',';

        private const string VALUE_ENCRYPTED_DATA = "EncryptedData";
        private const string ENCRYPTED_FIELD_VALUE = "(Encrypted Data)";
        private string m_encryptedData;

        private System.ComponentModel.IContainer components;
        private TextBox m_password;
        private ComboBox m_securityType;
        private TextBox m_ssid;
        private Label m_passwordLabel;
        private Label m_securityTypeLabel;
        private Label m_ssidLabel;

        /// <summary>
        /// Keeps ValueID to implementation mappings.
        /// </summary>
        private Dictionary<string, ControlValue> m_controls = new Dictionary<string, ControlValue>();
        /// <summary>
        /// Identifies the WiFi encrypted controls that were changed.
        /// </summary>
        private HashSet<Control> m_dirtyEncryptedControls = new HashSet<Control>();
        /// <summary>
        /// Keeps ValueID to implementation mappings for encrypted controls.
        /// </summary>
        private Dictionary<string, Control> m_encryptedControls = new Dictionary<string, Control>();

        /// <summary>
        /// Constructor
        /// </summary>
        public PluginWiFiApPanel()
        {
            // The controls must exist before the Register calls capture them in closures and
            // attach event handlers.
            InitializeComponent();
            // Register all the wifi controls here including encrypted and non-encrypted
            Register("SSID", m_ssid);
            // The values array index must match the combo box item order: index 0 is "Open", index
            // 1 is "WPA_PSK", and that string is what gets stored.
            Register("SecurityType", new string[] { "Open", "WPA_PSK" }, m_securityType, (int)SelectableWiFiSecurityType.Open);
            RegisterEncrypted("Password", m_password);

            // Setting the index raises security_type_changed, which disables the password field
            // for the default Open security type.
            m_securityType.SelectedIndex = (int)SelectableWiFiSecurityType.Open;
        }

        internal override void LoadData(PolicyContext context)
        {
            ParseEncodedValue(context.GetValueAsString(0));
        }

        internal override void ApplyData(PolicyContext context)
        {
            var decryptedLazyValue = GetDecryptedData();
            string value = GetEncodedValue(decryptedLazyValue);
            context.SetEnabled(value);
        }

        private string GetEncodedValue(Lazy<Dictionary<string, string>> decryptedValues)
        {
            // Encrypted controls are registered without a GetValue, so only plain fields (SSID,
            // SecurityType) pass this filter; the password reaches the policy string only through
            // the EncryptedData entry.
            IEnumerable<KeyValuePair<string, string>> all = from c in m_controls
                                                            where c.Value.GetValue != null
                                                            where c.Value.CheckEnabled()
                                                            select new KeyValuePair<string, string>(c.Key, c.Value.GetValue());

            // The stored ciphertext is re-encrypted only when an encrypted control changed;
            // otherwise the previously loaded m_encryptedData is written back unchanged and the
            // Lazy is never evaluated, so nothing is decrypted.
            if (m_dirtyEncryptedControls.Count > 0)
            {
                var kvps = from c in decryptedValues.Value
                           select c.Key + VALUE_NAME_SEPARATOR + EncodeValue(c.Value);

                //is this not a null policy, then encrypt
                m_encryptedData = kvps.Any() ? ValueHelper.EncryptString(kvps.Aggregate((a, b) => a + VALUES_SEPARATOR + b), this) : null;
            }

            //include the encrypted data value if it has been set
            if (m_encryptedData != null)
            {
                // The ciphertext is added as one more name/value pair, so EncodeValues escapes it
                // like any other value.
                var encryptedDataEntry = new KeyValuePair<string, string>(VALUE_ENCRYPTED_DATA, m_encryptedData);
                all = all.Concat(Enumerable.Repeat(encryptedDataEntry, 1));
            }

            return EncodeValues(all);
        }

        #region Encoding and decoding
        /// <summary>
        /// Static method to encode a list of value names and values using the format
        ///    <ValueName>:<EncodedValue>
        /// Each entry is combined with a ","
        /// </summary>
        /// <param name="values">A list of value name, value pairs</param>
        private static string EncodeValues(IEnumerable<KeyValuePair<string, string>> values)
        {
            // Example: SSID "a,b:c" and SecurityType "WPA_PSK" give
            // "SSID:a:1b::c,SecurityType:WPA_PSK". The name is not escaped, so value IDs must not
            // contain ',' or ':'.
            return values.Select(v => v.Key + VALUE_NAME_SEPARATOR + EncodeValue(v.Value)).Aggregate((v1, v2) => v1 + VALUES_SEPARATOR + v2);
        }

        /// <summary>
        /// Replaces all ',' with ':1' and ':' with '::'
        /// Will leave all other characters alone
        /// </summary>
        /// <param name="value">The value to encode</param>
        private static string EncodeValue(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                // Escaping ',' as ":1" means an encoded value never contains a bare ','. This lets
                // DecodeValues split on ',' before it unescapes anything.
                switch (c)
                {
                    // Replace ',' with ':1'
                    case VALUES_SEPARATOR:
                        sb.Append(VALUE_NAME_SEPARATOR);
                        sb.Append('1');
                        break;
                    //Replace ':' with '::'
                    case VALUE_NAME_SEPARATOR:
                        sb.Append(VALUE_NAME_SEPARATOR);
                        sb.Append(VALUE_NAME_SEPARATOR);
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns a lazily built map of the encrypted value names and their plain values, combining the
        /// previously stored encrypted data with the values of the encrypted controls that were changed.
        /// </summary>
        private Lazy<Dictionary<string, string>> GetDecryptedData()
        {
            return new Lazy<Dictionary<string, string>>(() =>
            {
                var decoded = new Dictionary<string, string>();
                //if all encrypted controls are either disabled or contain non-cached data, then use non-cached data
                if (!m_encryptedControls.Values.All(c => !c.Enabled || m_dirtyEncryptedControls.Contains(c)))
                {
                    // Stored entries are loaded first so the dirty controls below can override
                    // them; an encrypted value the user never touched keeps its stored plain
                    // value.
                    foreach (var keyValuePair in DecodeValues(ValueHelper.DecryptString(m_encryptedData, this)))
                    {
                        decoded[keyValuePair.Key] = keyValuePair.Value;
                    }
                }

                foreach (var encrypted in m_encryptedControls.Where(c => m_dirtyEncryptedControls.Contains(c.Value)))
                {
                    // A disabled dirty control removes its entry, so turning security to Open
                    // drops the password from the encrypted data.
                    if (encrypted.Value.Enabled)
                    {
                        decoded[encrypted.Key] = encrypted.Value.Text;
                    }
                    else
                    {
                        decoded.Remove(encrypted.Key);
                    }
                }

                return decoded;
            });
        }

        /// <summary>
        /// Static method to decode a list of value names and values as encoded by the reverse method above.
        /// Expected to see entries of the format:
        ///    <ValueName>:<EncodedValue>
        ///Each entry is combined with a ","
        /// </summary>
        /// <param name="raw">The encoded string to parse</param>
        private static IEnumerable<KeyValuePair<string,string>> DecodeValues(string raw)
        {
            if (string.IsNullOrEmpty(raw))
            {
                return Enumerable.Empty<KeyValuePair<string, string>>();
            }

            return
                raw.Split(VALUES_SEPARATOR)
                    //splits each value name pair
                    .Select(v => v.Split(new[] { VALUE_NAME_SEPARATOR }, 2))
                    //decode the values
                    .Select(v => new { Id = v[0], Value = v.Length > 1 ? DecodeValue(v[1]) : string.Empty })
                    .Select(v => new KeyValuePair<string, string>(v.Id, v.Value))
                    .ToList();
        }

        /// <summary>
        /// Replaces ':1' with ',' and '::' with ':'
        /// Will leave all other characters alone
        /// </summary>
        /// <param name="value">The encoded value to decode</param>
        private static string DecodeValue(string value)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                switch (value[i])
                {
                    // A ':' is always the first character of a two-character escape: ":1" becomes
                    // ',' and any other following character is copied, so "::" becomes ':'.
                    case VALUE_NAME_SEPARATOR:
                        //move to next char
                        ++i;
                        switch (value[i])
                        {
                            // Replace ':1' with ','
                            case '1':
                                sb.Append(VALUES_SEPARATOR);
                                break;
                            //Replace '::' with ':'
                            default:
                                sb.Append(value[i]);
                                break;
                        }
                        break;
                    default:
                        sb.Append(value[i]);
                        break;
                }
            }
            return sb.ToString();
        }
        #endregion

        #region Register methods
        /// <summary>
        /// Registers a text field control with the caller associated ValueID. If a default value is provided, then the control will be
        /// set to that default value whenever the value is not recognized by the implementing instance.
        /// </summary>
        /// <param name="valueId">The class of control</param>
        /// <param name="textbox">The control</param>
        /// <param name="defaultValue">The default value to use if the value is unrecognized</param>
        protected void Register(string valueId, TextBox textbox, string defaultValue = "")
        {
            m_controls.Add(valueId, new ControlValue
            {
                SetDefault = () =>
                {
                    //don't set default value if field is disabled
                    if (!textbox.Enabled)
                    {
                        return;
                    }

                    textbox.Text = defaultValue;
                },
                SetValue = v =>
                {
                    //don't set from value if field is disabled
                    if (!textbox.Enabled)
                    {
                        return;
                    }

                    // Values are trimmed on load and on read, so leading or trailing spaces in the
                    // SSID never reach the policy string.
                    textbox.Text = v.Trim();
                },
                GetValue = () => textbox.Text.Trim(),
                CheckEnabled = () => textbox.Enabled
            });
        }

        /// <summary>
        /// Registers an encrypted text field control with the caller associated ValueID.
        /// If a default value is provided, then the control will be
        /// set to that default value whenever the value is not recognized by the implementing instance.
        /// </summary>
        protected void RegisterEncrypted(string valueId, TextBox textbox, string defaultValue = "", Func<bool> condition = null, params Control[] controls)
        {
            m_controls.Add(valueId, new ControlValue
            {
                SetDefault = () =>
                {
                    //don't set default value if field is disabled
                    if (!textbox.Enabled)
                    {
                        return;
                    }

                    textbox.Text = defaultValue;
                },
                SetValue = v =>
                {
                    //don't set from value if field is disabled
                    if (!textbox.Enabled)
                    {
                        return;
                    }

                    // The password is not trimmed; spaces are kept as part of the secret.
                    textbox.Text = v;
                },
                CheckEnabled = () => textbox.Enabled
            });

            m_encryptedControls.Add(valueId, textbox);

            // Any text change marks the control dirty, including programmatic ones such as loading
            // the placeholder. ParseEncodedValue clears the set afterwards for that reason.
            textbox.TextChanged += (s, e) =>
            {
                Control ctrl = (Control)s;
                m_dirtyEncryptedControls.Add(ctrl);
            };
            //only replace encrypted data with readable text the first time you focus in
            textbox.GotFocus += (s, e) =>
            {
                Control ctrl = (Control)s;
                if (!m_dirtyEncryptedControls.Contains(ctrl))
                {
                    ctrl.Text = string.Empty;
                    m_dirtyEncryptedControls.Remove(ctrl);
                }
            };
            //clear dirty setting, when user leaves, so it a new value can be generated.
            textbox.LostFocus += (s, e) =>
            {
                Control ctrl = (Control)s;
                if (!m_dirtyEncryptedControls.Contains(ctrl))
                {
                    ctrl.Text = ENCRYPTED_FIELD_VALUE;
                    m_dirtyEncryptedControls.Remove(ctrl);
                }
            };
            // Re-enabling the field marks it dirty, so the next save rebuilds the encrypted data
            // from the current text instead of reusing the old ciphertext.
            textbox.EnabledChanged += (s, e) =>
            {
                Control ctrl = (Control)s;
                if (ctrl.Enabled)
                {
                    m_dirtyEncryptedControls.Add(ctrl);
                }
            };
        }

        /// <summary>
        /// Registers a dropdown control with the caller associated ValueID. If a default value is provided, then the control will be
        /// set to that default value whenever the value is not recognized by the implementing instance.
        /// </summary>
        /// <param name="valueId">The class of control</param>
        /// <param name="values">The list of valid values for this control. Values in the list should be sorted to match closely to the
        /// index order of the control.
        /// </param>
        /// <param name="comboBox">The control</param>
        /// <param name="defaultIndex">The control's default index</param>
        protected void Register(string valueId, string[] values, ComboBox comboBox, int defaultIndex = 0)
        {
            // An index past the end, including -1 when nothing is selected, maps to null instead
            // of a value. A null GetValue result also ends the search loop in
            // SetValueForSelectionUI.
            Func<int, string> getValue =
                i =>
                {
                    if (values.Length <= i)
                    {
                        return null;
                    }

                    return values[i];
                };

            m_controls.Add(valueId, new ControlValue
            {
                SetDefault = () =>
                {
                    //don't set default value if field is disabled
                    if (!comboBox.Enabled)
                    {
                        return;
                    }

                    comboBox.SelectedIndex = defaultIndex;
                },
                SetValue = v =>
                {
                    //don't set from value if field is disabled
                    if (!comboBox.Enabled)
                    {
                        return;
                    }

                    SetValueForSelectionUI(v, getValue, defaultIndex, i => comboBox.SelectedIndex = i);
                },
                GetValue = () => getValue(comboBox.SelectedIndex),
                CheckEnabled = () => comboBox.Enabled
            });
        }

		/// <summary>
		/// This static method will set the value for a selection UI control by searching the corresponding 
		/// list of values that is represented by a getValue delegate.  This will call the action function
		/// to set the corresponding control's value with found index in the list, and if the list does not
		/// contain the value to set, it will call the action function with the defaultIndex parameter instead.
		/// </summary>
		/// <param name="value">The value to set.</param>
		/// <param name="getValue">The delegate function to get the value by its index value in the corresponding list.</param>
		/// <param name="defaultIndex">The default index to set.</param>
		/// <param name="action">An action function to set the corresponding control's value.</param>
		private static void SetValueForSelectionUI(string value, Func<int, string> getValue, int defaultIndex, Action<int> action)
        {
            bool valueFound = false;
            if (value != null)
            {
                var index = 0;
                // The loop walks indexes until getValue returns null, so it relies on getValue
                // returning null past the end of the list.
                while (true)
                {
                    var currentValue = getValue(index);

                    if (currentValue == null)
                    {
                        break;
                    }

                    // Matching ignores case, so "wpa_psk" in a stored policy still selects index
                    // 1. Any unknown value or null falls back to defaultIndex.
                    if (string.Equals(currentValue, value, StringComparison.OrdinalIgnoreCase))
                    {
                        action(index);
                        valueFound = true;
                        break;
                    }

                    ++index;
                }
            }

            if (!valueFound)
            {
                action(defaultIndex);
            }
        }
        #endregion

        /// <summary>
        /// The class should expect to implement the control value matching and loading from the named
        /// values. This same method will be used to setup these implementing classes when the values are
        /// missing. Use this method and the implementing Register methods for writing the code to detect
        /// the value. Once the value has been detected using this method the implementer should call
        /// an appropriate SetValue method for the control. Note that a derived ComboBoxControl will
        /// expect to use the index values. Also note that if the Value ID is not known, then the
        /// implementing class should set SetDefault for the control as required.
        /// </summary>
        /// <param name="encodedValue">The value string encoded by the corresponding class</param>
        /// <remarks>Override to implement parsing logic.</remarks>
        protected virtual void ParseEncodedValue(string encodedValue)
        {
            // The stored ciphertext is reset before parsing, so a policy without an EncryptedData
            // entry does not keep a secret from an earlier load.
            m_encryptedData = null; //covers case when values are deleted from GPO

            //go over each control and detect the value-id of the input value.
            //load this value from the control. If not found, then set the defaults
            if (string.IsNullOrEmpty(encodedValue))
            {
                foreach (var control in m_controls.Values)
                {
                    control.SetDefault();
                }
            }
            else
            {
                var decoded = DecodeValues(encodedValue);
                // Controls are handled in registration order, so SecurityType is set, and the
                // password enabled or disabled, before the Password entry is handled. A disabled
                // password field ignores SetValue and SetDefault.
                foreach (var id in m_controls.Keys)
                {
                    var control = m_controls[id];
                    // Encrypted controls are never filled from the policy string; they always show
                    // the placeholder, and the real value stays inside m_encryptedData.
                    var value = m_encryptedControls.ContainsKey(id)
                        ? Enumerable.Repeat(ENCRYPTED_FIELD_VALUE, 1) :
                            from d in decoded
                            where d.Key == id
                            select d.Value;
                    if (value.Any())
                    {
                        control.SetValue(value.First());
                    }
                    else
                    {
                        control.SetDefault();
                    }
                }

                m_encryptedData = (from d in decoded
                                   where d.Key == VALUE_ENCRYPTED_DATA
                                   select d.Value).FirstOrDefault();
            }
            // Loading changes text, which marks encrypted controls dirty. Clearing the set here
            // makes the freshly loaded state count as unchanged, so a save without edits reuses
            // the stored ciphertext.
            m_dirtyEncryptedControls.Clear();
        }

        /// <summary>
        /// Validate all the time that all the values entered by the user are legal.  If we return
        /// false then we should put the focus on the bad value
        /// </summary>
        internal override bool ValidateData(PolicyContext context)
        {
            // An empty or whitespace-only SSID is rejected only while the field is enabled.
            if (m_ssid.Enabled && string.IsNullOrEmpty(m_ssid.Text.Trim()))
            {
                m_ssid.Focus();
                MessageBox.ShowError(Resources.POLICY_WIFI_VALIDATE_SSID_EMPTY);
                return false;
            }

            // The password is checked only while enabled, which is the case for WPA_PSK; with Open
            // security there is nothing to validate.
            if (m_password.Enabled && !Validation.VerifyWPA2Password(m_password.Text))
            {
                MessageBox.ShowWarning(Resources.POLICY_WIFI_VALIDATE_WPA_WPA2_PASSWORD_LENGTH);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Respond to change events from the controls
        /// </summary>
        private void Value_Changed(object sender, EventArgs e)
        {
            OnChanged(sender, e);
        }

        private void security_type_changed(object sender, EventArgs e)
        {
            //clear the password textbox on no security
            if (m_securityType.SelectedIndex == 0)
            {
                m_password.Text = string.Empty;
                m_password.Enabled = false;
            }
            else
            {
                m_password.Enabled = true;
            }

            OnChanged(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginWiFiApPanel));
            m_password = new TextBox();
            m_securityType = new ComboBox();
            m_ssid = new TextBox();
            m_passwordLabel = new Label();
            m_securityTypeLabel = new Label();
            m_ssidLabel = new Label();
            SuspendLayout();
            // 
            // m_password
            // 
            resources.ApplyResources(m_password, "m_password");
            m_password.Name = "m_password";
            m_password.TextChanged += new EventHandler(Value_Changed);
            // 
            // m_securityType
            // 
            m_securityType.DropDownStyle = ComboBoxStyle.DropDownList;
            m_securityType.FormattingEnabled = true;
            m_securityType.Items.AddRange(new object[] {
                resources.GetString("m_securityType.Items"),
                resources.GetString("m_securityType.Items1")});
            resources.ApplyResources(m_securityType, "m_securityType");
            m_securityType.Name = "m_securityType";
            m_securityType.SelectedIndexChanged += new EventHandler(security_type_changed);
            // 
            // m_ssid
            // 
            resources.ApplyResources(m_ssid, "m_ssid");
            m_ssid.Name = "m_ssid";
            m_ssid.TextChanged += new EventHandler(Value_Changed);
            // 
            // m_passwordLabel
            // 
            resources.ApplyResources(m_passwordLabel, "m_passwordLabel");
            m_passwordLabel.Name = "m_passwordLabel";
            // 
            // m_securityTypeLabel
            // 
            resources.ApplyResources(m_securityTypeLabel, "m_securityTypeLabel");
            m_securityTypeLabel.Name = "m_securityTypeLabel";
            // 
            // m_ssidLabel
            // 
            resources.ApplyResources(m_ssidLabel, "m_ssidLabel");
            m_ssidLabel.Name = "m_ssidLabel";
            // 
            // PluginWiFiApPanel
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(m_password);
            Controls.Add(m_securityType);
            Controls.Add(m_ssid);
            Controls.Add(m_passwordLabel);
            Controls.Add(m_securityTypeLabel);
            Controls.Add(m_ssidLabel);
            Name = "PluginWiFiApPanel";
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Internal class used to make control handling generic within GetEncodedValue and ParseEncodedValue
        /// </summary>
        private class ControlValue
        {
            public Action SetDefault { get; set; }
            public Action<string> SetValue { get; set; }
            public Func<string> GetValue { get; set; }
            public Func<bool> CheckEnabled { get; set; }
        }
    }
}
