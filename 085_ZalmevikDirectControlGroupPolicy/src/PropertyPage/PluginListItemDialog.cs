/*
 * Edits one list entry whose settings are stored as an escaped "key:value,key:value" string in a
 * ListViewItem's Tag. Derived dialogs bind value ids to controls through the Register methods and
 * bind list columns through RegisterColumn. LoadData parses the string into the controls through
 * ParseEncodedValue. OK_Click or getKeyValueString then trims, validates and re-encodes through
 * GetEncodedValue, and UpdateListItem rebuilds the item's text and subitems. Encrypted fields
 * share one encrypted blob stored under the EncryptedData key and show a placeholder until edited.
 * m_dirtyEncryptedControls records which fields hold fresh input, so only those are merged into
 * the blob on save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Zalmevik.Garratia.Windows;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    using CheckBox = System.Windows.Forms.CheckBox;
    /// <summary>
    /// All Register and RegisterColumn methods are protected, so the set of stored values and
    /// visible columns comes entirely from derived classes.
    /// </summary>
    public class PluginListItemDialog : BaseForm
    {
        /// <summary>
        /// Produces the text of one list view column when UpdateListItem rebuilds the item.
        /// </summary>
        private class ColumnValue
        {
            public Func<string> GetValue { get; set; }
        }

        /// <summary>
        /// Binds one value id to its control. ParseEncodedValue calls SetDefault and SetValue, and
        /// GetEncodedValue calls GetValue and CheckEnabled. A null GetValue or a false CheckEnabled
        /// keeps the value out of the plain pairs, which is how encrypted and disabled fields are
        /// left out.
        /// </summary>
        private class ControlValue
        {
            public Action SetDefault { get; set; }
            public Action<string> SetValue { get; set; }
            public Func<string> GetValue { get; set; }
            public Func<bool> CheckEnabled { get; set; }

        }

        /// <summary>
        /// UpdateListItem walks this dictionary in enumeration order and puts the first entry's
        /// text in the item's Text, the rest in subitems.
        /// </summary>
        private readonly Dictionary<string, ColumnValue> m_columns = new Dictionary<string, ColumnValue>();
        /// <summary>
        /// Keys become the keys of the encoded string. Dictionary.Add throws on a duplicate id, so
        /// each id can be registered once.
        /// </summary>
        private readonly Dictionary<string, ControlValue> m_controls = new Dictionary<string, ControlValue>();
        /// <summary>
        /// The ids here are encoded only inside the encrypted blob, never as plain pairs.
        /// </summary>
        private readonly Dictionary<string, Control> m_encryptedControls = new Dictionary<string, Control>();
        /// <summary>
        /// Encrypted text boxes whose Text holds real input rather than the placeholder.
        /// ParseEncodedValue empties it, and a non-empty set makes GetEncodedValue rebuild the
        /// blob.
        /// </summary>
        private readonly HashSet<Control> m_dirtyEncryptedControls = new HashSet<Control>();

        /// <summary>
        /// Encrypted text boxes are never added here, so secret values keep their surrounding
        /// spaces.
        /// </summary>
        private readonly List<TextBox> m_trimmingTextboxes = new List<TextBox>();
        /// <summary>
        /// The blob read from the EncryptedData pair, or the one GetEncodedValue last built; null
        /// when there is none.
        /// </summary>
        private string m_encryptedData;
        private const char VALUE_NAME_SEPARATOR = ':';
        private const char VALUES_SEPARATOR = ',';
        /// <summary>
        /// Reserved key for the blob; a control registered under this id would collide with it when
        /// parsing.
        /// </summary>
        private const string VALUE_ENCRYPTED_DATA = "EncryptedData";
        /// <summary>
        /// Placeholder shown in an encrypted box instead of its stored value; it is never written
        /// back because clean boxes are not read.
        /// </summary>
        private const string ENCRYPTED_FIELD_VALUE = "(Encrypted Data)";

        /// <summary>
        /// The item being edited; its Tag carries the encoded string and OK_Click writes the new
        /// string back into it.
        /// </summary>
        private ListViewItem m_listItem;

        private IContainer components;
        private Button m_ok;
        private Button m_cancel;
        private Panel m_panel;
        protected Button m_advanced;

		public PluginListItemDialog()
        {
            InitializeComponent();
		}

        public IEnumerable<string> Columns
        {
            get
            {
                return m_columns.Keys;
            }
        }

        public ListViewItem ListItem
        {
            get
            {
                return m_listItem;
            }
        }

        /// <summary>
        /// Must be set before a RegisterPrimary control's SetDefault runs, because that default
        /// invokes it to scan the other entries.
        /// </summary>
        public Func<IEnumerable<ListViewItem>> GetListItems { get; set; }

        /// <summary>
        /// Edits an existing item in place; a Tag that is not a string is treated like an empty
        /// value, so every control gets its default.
        /// </summary>
        public void LoadData(ListViewItem item)
        {
            m_listItem = item;
            ParseEncodedValue(item.Tag as string);
        }

        /// <summary>
        /// Wraps the value in a fresh item and fills its columns at once. For a new, empty value,
        /// every enabled encrypted box is marked dirty afterwards, so its default text is encrypted
        /// on save instead of being treated as an untouched placeholder.
        /// </summary>
        public void LoadData(string itemValue)
        {
            m_listItem = new ListViewItem();
            m_listItem.Tag = itemValue;
            ParseEncodedValue(itemValue);
            UpdateListItem();
            if (string.IsNullOrEmpty(itemValue))
            {
                // Must follow ParseEncodedValue, which empties the dirty set as its last step.
                MakeAllNewEncryptedControlToDirtyList();
            }
        }

        /// <summary>
        /// Disabled encrypted boxes are skipped, so they are not stored.
        /// </summary>
        private void MakeAllNewEncryptedControlToDirtyList()
        {
            foreach (Control control in m_encryptedControls.Values.Where(v => v.Enabled))
            {
                m_dirtyEncryptedControls.Add(control);
            }
        }

        /// <summary>
        /// Shows the placeholder again and marks the box clean, so the previously stored value is
        /// kept on save.
        /// </summary>
        protected void ResetEncryptedControl(TextBox encryptedControl)
        {
            if (encryptedControl.Enabled)
            {
                encryptedControl.Text = ENCRYPTED_FIELD_VALUE;
                Control control = encryptedControl;
                // Assigning Text above fires TextChanged, which marks the box dirty; removing it
                // here, after the assignment, undoes that.
                if (m_dirtyEncryptedControls.Contains(control))
                {
                    m_dirtyEncryptedControls.Remove(control);
                }
            }
        }

        /// <summary>
        /// Runs the same trimming, validation and encoding as OK_Click but returns the string
        /// instead of updating the item; an empty string means validation failed. It may still
        /// replace m_encryptedData.
        /// </summary>
        public string getKeyValueString()
        {
            foreach (var control in m_trimmingTextboxes)
            {
                // Trimming in place before validation lets validators and the encoder see the same
                // text the user will see.
                control.Text = control.Text.Trim();
            }

            if (!ValidateData())
            {
                return String.Empty;
            }

            // One Lazy is shared by validation and encoding, so the stored blob is decrypted at
            // most once and only if something reads it.
            var decyptedData = GetDecryptedData();
            if (!ValidateEncryptedData(decyptedData))
            {
                return String.Empty;
            }

            return GetEncodedValue(decyptedData);
        }

        /// <summary>
        /// Encodes the current control state without trimming or validation.
        /// </summary>
        public string GetValue()
        {
            var decyptedData = GetDecryptedData();
            return GetEncodedValue(decyptedData);
        }


        /// <summary>
        /// DialogResult is set only after both validations pass; m_ok has no DialogResult of its
        /// own, so a failed check leaves the dialog open.
        /// </summary>
        private void OK_Click(object sender, EventArgs e)
        {
            foreach (var control in m_trimmingTextboxes)
            {
                control.Text = control.Text.Trim();
            }

            if (!ValidateData())
            {
                return;
            }

            var decyptedData = GetDecryptedData();
            if (!ValidateEncryptedData(decyptedData))
            {
                return;
            }

            // The Tag must get the new string before UpdateListItem rebuilds the columns from the
            // controls.
            m_listItem.Tag = GetEncodedValue(decyptedData);
            UpdateListItem();
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Cancelling works through m_cancel's DialogResult.Cancel, so nothing is needed here.
        /// </summary>
        private void Cancel_Click(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Resets the blob first so a previously loaded one cannot leak into this entry. For
        /// example, "Host:a,Port:80" with ids Host, Port and User gives Host "a", Port 80 and
        /// User's default.
        /// </summary>
        protected virtual void ParseEncodedValue(string encodedValue)
        {
            m_encryptedData = null;

            if (String.IsNullOrEmpty(encodedValue))
            {
                foreach (var controlValue in m_controls.Values)
                {
                    controlValue.SetDefault();
                }
            }
            else
            {
                // With an empty value every control just gets its default; only here is the string
                // split into pairs.
                var valuesPair = DecodeValues(encodedValue);

                foreach (var valuePairId in m_controls.Keys)
                {
                    var controlValue = m_controls[valuePairId];

                    var controlValues = Enumerable.Empty<string>();
                    // An enabled encrypted box only gets the placeholder, and its real value stays
                    // in the blob. A disabled one finds no value and falls through to SetDefault.
                    if (m_encryptedControls.ContainsKey(valuePairId))
                    {
                        if (m_encryptedControls[valuePairId].Enabled)
                        {
                            controlValues = Enumerable.Repeat(ENCRYPTED_FIELD_VALUE, 1);
                        }
                    }
                    else
                    {
                        // If a key appears twice, the first pair wins.
                        controlValues = valuesPair.Where(v => v.Key == valuePairId).Select(v => v.Value);
                    }

                    if (controlValues.Any())
                    {
                        controlValue.SetValue(controlValues.First());
                    }
                    else
                    {
                        controlValue.SetDefault();
                    }
                }

                m_encryptedData =
                    valuesPair.Where(v => v.Key == VALUE_ENCRYPTED_DATA).Select(v => v.Value).FirstOrDefault();

            }

            // SetValue and SetDefault on encrypted boxes fire TextChanged and mark them dirty;
            // clearing afterwards leaves every box clean after a load.
            m_dirtyEncryptedControls.Clear();
        }

        protected virtual bool ValidateData()
        {
            return true;
        }

        /// <summary>
        /// Receives the Lazy so an override decrypts only if it reads Value.
        /// </summary>
        protected virtual bool ValidateEncryptedData(Lazy<Dictionary<string, string>> data)
        {
            return true;
        }

        /// <summary>
        /// The stored blob is decrypted only when some enabled encrypted box is still clean and
        /// needs its old value. Dirty boxes then overwrite it with their text, or remove their key
        /// when disabled. For example, with User and Pass stored and only Pass retyped, the result
        /// has the old User and the new Pass.
        /// </summary>
        private Lazy<Dictionary<string, string>> GetDecryptedData()
        {
            return new Lazy<Dictionary<string, string>>(() =>
            {
                var values = new Dictionary<string, string>();
                // All(...) is true when every enabled box has fresh input, and then the blob is
                // not needed.
                if (!m_encryptedControls.Values.All(c => !c.Enabled || m_dirtyEncryptedControls.Contains(c)))
                {
                    foreach (var pair in DecodeValues(ValueHelper.DecryptString(m_encryptedData, this)))
                    {
                        values[pair.Key] = pair.Value;
                    }
                }
                foreach (var pair in m_encryptedControls.Where(c => m_dirtyEncryptedControls.Contains(c.Value)))
                {
                    if (pair.Value.Enabled)
                    {
                        values[pair.Key] = pair.Value.Text;
                    }
                    else
                    {
                        values.Remove(pair.Key);
                    }
                }
                return values;
            });
        }

        /// <summary>
        /// Builds plain pairs from controls that have a GetValue and are enabled. When nothing
        /// encrypted changed, the existing blob is reused without decrypting it. The EncryptedData
        /// pair is appended last, and EncodeValues escapes any ',' or ':' in it.
        /// </summary>
        protected virtual string GetEncodedValue(Lazy<Dictionary<string, string>> decryptedValues)
        {
            var listValues =
                    m_controls.Where(c => c.Value.GetValue != null)
                              .Where(c => c.Value.CheckEnabled())
                              .Select(c => new KeyValuePair<string, string>(c.Key, c.Value.GetValue()));

            // Only an edit forces the blob to be rebuilt. An empty decrypted dictionary sets it to
            // null, so no EncryptedData pair is written.
            if(m_dirtyEncryptedControls.Count > 0)
            {
                var values = decryptedValues.Value.Select(c => c.Key + VALUE_NAME_SEPARATOR + EncodeValue(c.Value));
                // Secret pairs are joined as "key:value,key:value" with EncodeValue escaping, so a
                // ',' or ':' typed into a secret field survives the next DecodeValues.
                m_encryptedData = values.Any() ? ValueHelper.EncryptString(values.Aggregate((a, b) => a + VALUES_SEPARATOR + b), this) : null;
            }

            if(m_encryptedData != null)
            {
                var last = new KeyValuePair<string, string>(VALUE_ENCRYPTED_DATA, m_encryptedData);
                listValues = listValues.Concat(Enumerable.Repeat(last, 1));
            }

            return EncodeValues(listValues);
        }

        /// <summary>
        /// Default returns null; derived dialogs may override it.
        /// </summary>
        public virtual string GetItemString()
        {
            return null;
        }

        public virtual void DeleteData(ListViewItem item)
        {

        }

        /// <summary>
        /// update the item in gui
        /// </summary>
        private void UpdateListItem()
        {
            // Subitems are rebuilt from scratch each time, so their number always follows
            // m_columns.
            m_listItem.SubItems.Clear();
            // The first column becomes the item's Text, and each later column a subitem in the
            // same order. Without columns, the item's own ToString() is used as its text.
            if (m_columns.Count > 0)
            {
                bool first = true;
                foreach (KeyValuePair<string, ColumnValue> pair in m_columns)
                {
                    if (first)
                    {
                        m_listItem.Text = pair.Value.GetValue();
                        first = false;
                    }
                    else
                    {
                        m_listItem.SubItems.Add(pair.Value.GetValue());
                    }
                }
            }
            else
            {
                m_listItem.Text = m_listItem.ToString();
            }
        }

        /// <summary>
        /// Column text is trimmed, matching what Register stores for text boxes.
        /// </summary>
        protected void RegisterColumn(string columnName, TextBox textBox)
        {
            m_columns.Add(columnName, new ColumnValue { GetValue = () => (textBox.Text.Trim()) });
        }

        protected void RegisterColumn(string columnName, ComboBox comboBox)
        {
            m_columns.Add(columnName, new ColumnValue { GetValue = () => (comboBox.Text) });
        }

        /// <summary>
        /// Shows the display value at the index of the first checked button, or an empty string if
        /// none is checked; displayValues needs an entry for each button index.
        /// </summary>
        protected void RegisterColumn(string columnName, IList<RadioButton> radioButtons, IList<string> displayValues)
        {
            m_columns.Add(columnName, new ColumnValue
                {
                    GetValue =
                        () =>
                        {
                            var index =
                                radioButtons
                                .Select((btn, i) => new { Checked = btn.Checked, i = i })
                                .Where(i => i.Checked)
                                .Select(i => displayValues[i.i])
                                .FirstOrDefault();
                            return index ?? String.Empty;
                        }
                });
        }

        protected void RegisterColumn(string columnName, Func<string> getValue)
        {
            m_columns.Add(columnName, new ColumnValue { GetValue = getValue });
        }

        /// <summary>
        /// The value is trimmed both when loaded and when read. SetValue is skipped while the box
        /// is disabled, and a disabled box is also left out by CheckEnabled.
        /// </summary>
        protected void Register(String valueId, TextBox textbox, string defaultValue = "")
        {
            m_controls.Add(valueId, new ControlValue
            {
                SetDefault = () =>
                {
                    textbox.Text = defaultValue;
                },
                SetValue = (v) =>
                {
                    if (textbox.Enabled)
                    {
                        textbox.Text = v.Trim();
                    }
                },
                GetValue = () =>
                {
                    return textbox.Text.Trim();
                },
                CheckEnabled = () =>
                {
                    return textbox.Enabled;
                }
            });
            //register the textbox in textboxes to trim spaces before the value is set/get
            m_trimmingTextboxes.Add(textbox);

        }

        /// <summary>
        /// The default is the prefix plus one more than the largest numeric suffix among the other
        /// items. For example, with "Server", "Server1", "server4" and "ServerX", the result is
        /// "Server5": the prefix match ignores case and non-numeric suffixes are skipped.
        /// </summary>
        protected void RegisterPrimary(String valueId, TextBox textbox, string defaultValue)
        {
            m_controls.Add(valueId, new ControlValue
            {
                SetDefault = () =>
                {
                    var num = 0;
                    foreach (var item in this.GetListItems())
                    {
                        int tmp;
                        // The current item is excluded so that re-defaulting an entry does not
                        // count its own name.
                        if ((item != this.ListItem) && item.Text.StartsWith(defaultValue, StringComparison.CurrentCultureIgnoreCase) && int.TryParse(item.Text.Substring(defaultValue.Length), out tmp) && tmp > num)
                        {
                            num = tmp;
                        }
                    }
                    num++;
                    textbox.Text = defaultValue + num;
                },
                SetValue = (v) =>
                {
                    if (textbox.Enabled)
                    {
                        textbox.Text = v.Trim();
                    }
                },
                GetValue = () =>
                {
                    return textbox.Text.Trim();
                },
                CheckEnabled = () =>
                {
                    return textbox.Enabled;
                }
            });
            //register the textbox in textboxes to trim spaces before the value is set/get
            m_trimmingTextboxes.Add(textbox);

        }

        /// <summary>
        /// Lets a derived validator tell whether an encrypted box holds new input or only the
        /// placeholder.
        /// </summary>
        protected bool IsEncryptedControlChanged(Control control)
        {
            return m_dirtyEncryptedControls.Contains(control);
        }

        /// <summary>
        /// GetValue is left null, so this value never appears as a plain pair and is stored only
        /// inside the blob. The handlers below keep the placeholder and dirty state in step as the
        /// user moves through the box.
        /// </summary>
        protected void RegisterEncrypted(string valueId, TextBox textbox, string defaultValue = "", Func<bool> condition = null, params Control[] controls)
        {
            m_controls.Add(valueId, new ControlValue
            {
                SetDefault = () =>
                {
                    textbox.Text = defaultValue;
                },
                SetValue = (v) =>
                {
                    if (textbox.Enabled)
                    {
                        textbox.Text = v;
                    }
                },
                CheckEnabled = () =>
                {
                    return textbox.Enabled;
                }
            });

            m_encryptedControls.Add(valueId, textbox);

            // Any text change, including ones made in code, marks the box as holding real input.
            textbox.TextChanged += (s, e) =>
            {
                Control encryptedTextbox = (Control)s;
                m_dirtyEncryptedControls.Add(encryptedTextbox);
            };

            // A clean box is emptied on focus so the user types into a blank field instead of over
            // the placeholder.
            textbox.GotFocus += (s, e) =>
            {
                Control encryptedTextbox = (Control)s;
                if (!m_dirtyEncryptedControls.Contains(encryptedTextbox))
                {
                    encryptedTextbox.Text = string.Empty;
                    // The Text assignment above fired TextChanged and marked the box dirty;
                    // removing it keeps a merely focused box clean.
                    m_dirtyEncryptedControls.Remove(encryptedTextbox);
                }
            };

            // If nothing was typed, the placeholder returns and the box stays clean, so the stored
            // value is kept.
            textbox.LostFocus += (s, e) =>
            {
                Control encryptedTextbox = (Control)s;
                if (!m_dirtyEncryptedControls.Contains(encryptedTextbox))
                {
                    encryptedTextbox.Text = ENCRYPTED_FIELD_VALUE;
                    m_dirtyEncryptedControls.Remove(encryptedTextbox);
                }
            };

            // Toggling a clean box replaces its text with the default and marks it dirty. An
            // enabled box then saves the default, and a disabled one has its key dropped from the
            // blob.
            textbox.EnabledChanged += (s, e) =>
            {
                Control encryptedTextbox = (Control)s;
                if (!m_dirtyEncryptedControls.Contains(encryptedTextbox))
                {
                    encryptedTextbox.Text = defaultValue;
                    m_dirtyEncryptedControls.Add(encryptedTextbox);
                }
            };
        }

        /// <summary>
        /// A null, non-numeric or disabled input writes the default. Setting NumericUpDown.Value
        /// outside Minimum..Maximum throws ArgumentOutOfRangeException, so the default and stored
        /// numbers must fit the box's range.
        /// </summary>
        protected void Register(String valueId, NumericUpDown numericBox, int defaultValue = 0)
        {
            m_controls.Add(valueId, new ControlValue
            {
                SetDefault = () =>
                {
                    numericBox.Value = defaultValue;
                },
                SetValue = (v) =>
                {
                    int value;
                    if (numericBox.Enabled && v != null && Int32.TryParse(v, out value))
                    {
                        numericBox.Value = value;
                    }
                    else
                    {
                        numericBox.Value = defaultValue;
                    }
                },
                GetValue = () =>
                {
                    return numericBox.Value.ToString();
                },
                CheckEnabled = () =>
                {
                    return numericBox.Enabled;
                }
            });
        }

        protected void Register(String valueId, String[] values, RadioButton[] radioButtons, int defaultIndex = 0)
        {
            Register(valueId, values, radioButtons, () => defaultIndex);
        }

        /// <summary>
        /// values[i] belongs to radioButtons[i]. Matching ignores case, and an unknown stored value
        /// checks the default button. For example, with {"tcp","udp"}, "UDP" checks the second
        /// button. GetValue returns the first checked button's value, or an empty string.
        /// </summary>
        protected void Register(String valueId, String[] values, RadioButton[] radioButtons, Func<int> getDefaultIndex)
        {
            m_controls.Add(valueId, new ControlValue
            {
                SetDefault = () =>
                {
                    radioButtons[getDefaultIndex()].Checked = true;
                },
                SetValue = (v) =>
                {
                    if (radioButtons.Any(btn => btn.Enabled))
                    {
                        SetValueForSelectionUI(v, i => (values.Length <= i) ? null : values[i], getDefaultIndex(), i => radioButtons[i].Checked = true);
                    }
                },
                GetValue = () =>
                {
                    for (int i = 0; i < values.Length; ++i)
                    {
                        if (radioButtons[i].Checked)
                        {
                            return values[i];
                        }
                    }
                    return String.Empty;
                },
                CheckEnabled = () =>
                {
                    return radioButtons.Any(btn => btn.Enabled);
                }
            });
        }

        /// <summary>
        /// Stores a single radio button as "1" or "0"; any stored string other than "1" unchecks
        /// it.
        /// </summary>
        protected void Register(String valueId, RadioButton radioButton, bool defaultValue)
        {
            m_controls.Add(valueId, new ControlValue
            {
                SetDefault = () =>
                {
                    radioButton.Checked = defaultValue;
                },
                SetValue = (v) =>
                {
                    if (radioButton.Enabled)
                    {
                        radioButton.Checked = string.Equals(v, "1", StringComparison.InvariantCulture);
                    }
                },
                GetValue = () =>
                {
                    return radioButton.Checked ? "1" : "0";
                },
                CheckEnabled = () =>
                {
                    return radioButton.Enabled;
                }
            });
        }

        /// <summary>
        /// The lookup returns null past the array's end, which stops SetValueForSelectionUI's scan.
        /// </summary>
        protected void Register(String valueId, string[] values, ComboBox comboBox, int defaultIndex = 0)
        {
            Register(valueId,
                     i => ((values.Length <= i) ? null : values[i]),
                     comboBox,
                     defaultIndex);
        }

        /// <summary>
        /// getValue(i) must return null after the last item, because SetValueForSelectionUI scans
        /// upward from 0 until it sees null. A disabled combo is cleared by SetDefault.
        /// </summary>
        protected void Register(String valueId, Func<int, string> getValue, ComboBox comboBox, int defaultIndex = 0)
        {
            m_controls.Add(valueId, new ControlValue
            {
                SetDefault = () =>
                {
                    if (comboBox.Enabled)
                    {
                        comboBox.SelectedIndex = defaultIndex;
                    }
                    else
                    {
                        comboBox.SelectedItem = null;
                    }
                },
                SetValue = (v) =>
                {
                    if (comboBox.Enabled)
                    {
                        SetValueForSelectionUI(v, getValue, defaultIndex, i => comboBox.SelectedIndex = i);
                    }
                },
                GetValue = () =>
                {
                    return getValue(comboBox.SelectedIndex);
                },
                CheckEnabled = () =>
                {
                    return comboBox.Enabled;
                }
            });

        }

        /// <summary>
        /// Free text is kept as typed when read, but trimmed when loaded.
        /// </summary>
        protected void Register(String valueId, ComboBox comboBox, string defaultValue = "")
        {
            m_controls.Add(valueId, new ControlValue
            {
                SetDefault = () =>
                {
                    if (comboBox.Enabled)
                    {
                        comboBox.Text = defaultValue;
                    }
                    else
                    {
                        comboBox.SelectedItem = null;
                    }
                },
                SetValue = (v) =>
                {
                    if (comboBox.Enabled)
                    {
                        comboBox.Text = v.Trim();
                    }
                },
                GetValue = () =>
                {
                    return comboBox.Text;
                },
                CheckEnabled = () =>
                {
                    return comboBox.Enabled;
                }
            });

        }

        /// <summary>
        /// "0" maps to Unchecked and "1" to Checked; anything else becomes Indeterminate, which is
        /// written back as an empty string.
        /// </summary>
        protected void Register(String valueId, CheckBox checkBox, CheckState defaultState = CheckState.Unchecked)
        {
            m_controls.Add(valueId, new ControlValue
            {
                SetDefault = () =>
                {
                    checkBox.CheckState = defaultState;
                },
                SetValue = (value) =>
                {
                    if (checkBox.Enabled)
                    {
                        checkBox.CheckState = value == "0" ? CheckState.Unchecked : value == "1" ? CheckState.Checked : CheckState.Indeterminate;
                    }
                },
                GetValue = () =>
                {
                    return checkBox.CheckState == CheckState.Unchecked ? "0" : checkBox.CheckState == CheckState.Checked ? "1" : string.Empty;
                },
                CheckEnabled = () =>
                {
                    return checkBox.Enabled;
                }
            });
        }

        /// <summary>
        /// getIndex picks one box from the array at each call. An index out of range makes
        /// CheckEnabled false, so the value is omitted. The custom checked and unchecked strings
        /// replace "1" and "0".
        /// </summary>
        protected void Register(String valueId, CheckBox[] checkBoxes, Func<int> getIndex, string checkedValue, string uncheckValue, CheckState defaultState = CheckState.Unchecked)
        {
            m_controls.Add(valueId, new ControlValue
            {
                SetDefault = () =>
                {
                    foreach (var checkbox in checkBoxes)
                    {
                        checkbox.CheckState = defaultState;
                    }
                },
                SetValue = (value) =>
                {
                    var i = getIndex();
                    if (i >= 0 && i < checkBoxes.Length && checkBoxes[i].Enabled)
                    {
                        checkBoxes[getIndex()].CheckState = value == uncheckValue ? CheckState.Unchecked : value == checkedValue ? CheckState.Checked : CheckState.Indeterminate;
                    }
                },
                GetValue = () =>
                {
                    var i = getIndex();
                    if (i >= 0 && i < checkBoxes.Length)
                    {
                        if (checkBoxes[i].CheckState == CheckState.Unchecked)
                        {
                            return uncheckValue;
                        }
                        else if (checkBoxes[i].CheckState == CheckState.Checked)
                        {
                            return checkedValue;
                        }
                    }
                    return string.Empty;
                },
                CheckEnabled = () =>
                {
                    var i = getIndex();
                    return i >= 0 && i < checkBoxes.Length && checkBoxes[i].Enabled;
                }
            });
        }

        /// <summary>
        /// Raw delegates; passing a null getValue keeps the value out of the plain pairs, as with
        /// encrypted fields.
        /// </summary>
        protected void Register(String valudId, Action setDefault, Action<string> setValue, Func<string> getValue, Func<bool> checkEnabled)
        {
            m_controls.Add(valudId, new ControlValue
            {
                SetDefault = setDefault,
                SetValue = setValue,
                GetValue = getValue,
                CheckEnabled = checkEnabled
            });
        }

        /// <summary>
        /// Tries candidates 0, 1, 2… until getValue returns null and selects the first
        /// case-insensitive match. A null value or no match selects defaultIndex. For example, with
        /// {"Low","High"}, "high" selects 1 and "medium" selects the default.
        /// </summary>
        private static void SetValueForSelectionUI(string value, Func<int, string> getValue, int defaultIndex, Action<int> action)
        {
            bool found = false;
            if (value != null)
            {
                var j = 0;
                for (; getValue(j) != null; ++j)
                {
                    if (getValue(j).Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        action(j);
                        found = true;
                        break;
                    }
                }
            }
            if (!found)
            {
                action(defaultIndex);
            }
        }



        /// <summary>
        /// Only values are escaped, so keys must not contain ',' or ':'. Aggregate without a seed
        /// throws InvalidOperationException on an empty sequence, so at least one pair is required.
        /// </summary>
        public static string EncodeValues(IEnumerable<KeyValuePair<string, string>> values)
        {
            return values.Select(v => (v.Key + VALUE_NAME_SEPARATOR + EncodeValue(v.Value))).Aggregate((v1, v2) => (v1 + VALUES_SEPARATOR + v2));
        }

        /// <summary>
        /// Returns the first pair whose key matches exactly, case included. For example, "A:1,B:x"
        /// with "B" gives "x". A null or empty raw string or key gives defaultValue.
        /// </summary>
        public static string GetKeyValue(string raw, string keyName, string defaultValue = "")
        {
            string value = defaultValue;
            if (string.IsNullOrEmpty(raw) || string.IsNullOrEmpty(keyName))
            {
                return value;
            }

            foreach (var pair in DecodeValues(raw))
            {
                if (pair.Key.Equals(keyName))
                {
                    value = pair.Value;
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// Because EncodeValue turns every ',' in a value into ":1", splitting on ',' cannot cut a
        /// value. For example, "A:x:1y,B" decodes to A = "x,y" and B = "". The result is
        /// materialized as a list.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> DecodeValues(string raw)
        {
            if (string.IsNullOrEmpty(raw))
            {
                return Enumerable.Empty<KeyValuePair<string, string>>();
            }
            else
            {
                return raw.Split(VALUES_SEPARATOR).Select(v => v.Split(new[] { VALUE_NAME_SEPARATOR }, 2)).Select(v => new { Id = v[0], Value = v.Length > 1 ? DecodeValue(v[1]) : string.Empty }).Select(v => new KeyValuePair<string, string>(v.Id, v.Value)).ToList();
            }
        }

        /// <summary>
        /// Encode the raw string value to a string suitable for storing
        /// in the gpo value storage (LDAP)
        /// 
        /// any ',' is replaced by ':1'   // replacing comma (0x2C) with digit one (0x31)
        /// any ':' is replaced by '::
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EncodeValue(string value)
        {
            StringBuilder sb = new StringBuilder();
            int length = value.Length;
            // For example, "a,b:c" becomes "a:1b::c".
            for (int i = 0; i < length; i++)
            {
                char c = value[i];
                if (c == VALUES_SEPARATOR)
                {
                    // , -> :1
                    sb.Append(VALUE_NAME_SEPARATOR);
                    sb.Append('1');
                }
                else if (c == VALUE_NAME_SEPARATOR)
                {
                    sb.Append(VALUE_NAME_SEPARATOR);
                    sb.Append(VALUE_NAME_SEPARATOR);
                }
                else
                {
                    sb.Append(c);
                }


            }

            return sb.ToString();
        }

        /// <summary>
        /// A ':' followed by '1' becomes ','. A ':' followed by any other character is dropped and
        /// that character kept, so "::" becomes ':'. For example, "a:1b::c" decodes to "a,b:c".
        /// </summary>
        private static string DecodeValue(string value)
        {
            StringBuilder sb = new StringBuilder();
            int length = value.Length;
            for (int i = 0; i < length; i++)
            {
                if (value[i] == VALUE_NAME_SEPARATOR)
                {
                    i++;
                    if (value[i] == '1')
                    {
                        // ignore the ':'; append ','
                        sb.Append(VALUES_SEPARATOR);
                        continue;
                    }

                }
                sb.Append(value[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Recursing to the parent first selects the enclosing tab pages from the outermost inward.
        /// Only then is the target focused, so the control is visible when it gets focus.
        /// </summary>
        protected void Focus(Control control)
        {
            if (control == null)
            {
                return;
            }

            Focus(control.Parent);

            var page = control as TabPage;
            var tabControl = control.Parent as TabControl;
            if (tabControl != null && page != null)
            {
                tabControl.SelectedTab = page;
            }
            else
            {
                control.Focus();
            }
        }

        /// <summary>
        /// Applies UpdateEnable to every child, recursing into nested panels and tab controls. With
        /// AutoCheck radio buttons, checking each one in turn leaves the last one checked, so the
        /// first radio found is re-checked at the end. Always returns true.
        /// </summary>
        private static bool UpdateControlCollection(bool isEnabled, Control.ControlCollection controls)
        {
            RadioButton firstRadioButton = null;
            foreach (Control control in controls)
            {
                firstRadioButton = firstRadioButton ?? control as RadioButton;
                UpdateEnable(isEnabled, control);
            }

            if (firstRadioButton != null)
            {
                firstRadioButton.Checked = isEnabled;
            }

            return true;
        }

        /// <summary>
        /// Returns false for a non-TabControl so UpdateEnable's chain moves on to the next handler.
        /// </summary>
        private static bool UpdateTabControl(bool isEnabled, TabControl tabControl)
        {
            if (tabControl == null)
            {
                return false;
            }

            tabControl.Enabled = isEnabled;
            return UpdateControlCollection(isEnabled, tabControl.Controls);
        }

        private static bool UpdatePanel(bool isEnabled, Panel subPanel)
        {
            if (subPanel == null)
            {
                return false;
            }
            subPanel.Enabled = isEnabled;
            UpdateControlCollection(isEnabled, subPanel.Controls);
            return true;
        }


        /// <summary>
        /// An enabled combo with no selection gets index 0, which needs at least one item. A
        /// disabled combo is cleared, and Register's SetDefault treats a disabled combo the same
        /// way.
        /// </summary>
        private static bool UpdateComboBox(bool isEnabled, ComboBox comboBox)
        {
            if (comboBox == null)
            {
                return false;
            }
            comboBox.Enabled = isEnabled;
            if (comboBox.Enabled && comboBox.SelectedItem == null)
            {
                comboBox.SelectedIndex = 0;
            }
            else if (!comboBox.Enabled)
            {
                comboBox.SelectedItem = null;
            }
            return true;
        }

        private static bool UpdateNumericUpDown(bool isEnabled, NumericUpDown numericUpDown)
        {
            if (numericUpDown == null)
            {
                return false;
            }
            numericUpDown.Enabled = isEnabled;
            return true;
        }

        /// <summary>
        /// Enabling also checks the button, and disabling unchecks it.
        /// </summary>
        private static bool UpdateRadioButton(bool isEnabled, RadioButton radioButton)
        {
            if (radioButton == null)
            {
                return false;
            }
            radioButton.Enabled = isEnabled;
            radioButton.Checked = isEnabled;
            return true;
        }
        private static bool UpdateControl(bool isEnabled, Control control)
        {
            control.Enabled = isEnabled;
            return true;
        }

        /// <summary>
        /// Disabling clears Checked through &amp;=; enabling leaves the existing state alone.
        /// </summary>
        private static bool UpdateCheckBox(bool isEnabled, CheckBox checkbox)
        {
            if (checkbox == null)
            {
                return false;
            }
            checkbox.Enabled = isEnabled;
            checkbox.Checked &= isEnabled;
            return true;
        }

        /// <summary>
        /// Each handler returns false when its cast yields null, so the || chain runs only the
        /// first handler that matches. UpdateControl comes last and catches every other control
        /// type, so new types must be placed before it.
        /// </summary>
        protected static void UpdateEnable(bool isEnabled, params Control[] controls)
        {
            foreach (Control control in controls)
            {
                var changed =
                    UpdateTabControl(isEnabled, control as TabControl) ||
                    UpdatePanel(isEnabled, control as Panel) ||
                    UpdateComboBox(isEnabled, control as ComboBox) ||
                    UpdateNumericUpDown(isEnabled, control as NumericUpDown) ||
                    UpdateRadioButton(isEnabled, control as RadioButton) ||
                    UpdateCheckBox(isEnabled, control as CheckBox) ||
                    UpdateControl(isEnabled, control);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AcceptButton makes Enter run OK_Click. Cancel has DialogResult.Cancel and is the
        /// CancelButton, so Escape closes the dialog without touching the item.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PluginListItemDialog));
            this.m_ok = new Button();
            this.m_cancel = new Button();
            this.m_panel = new Panel();
            this.m_advanced = new Button();
            this.m_panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_ok
            // 
            resources.ApplyResources(this.m_ok, "m_ok");
            this.m_ok.Name = "m_ok";
            this.m_ok.UseVisualStyleBackColor = true;
            this.m_ok.Click += new EventHandler(this.OK_Click);
            // 
            // m_cancel
            // 
            resources.ApplyResources(this.m_cancel, "m_cancel");
            this.m_cancel.DialogResult = DialogResult.Cancel;
            this.m_cancel.Name = "m_cancel";
            this.m_cancel.UseVisualStyleBackColor = true;
            this.m_cancel.Click += new EventHandler(this.Cancel_Click);
            // 
            // m_panel
            // 
            this.m_panel.Controls.Add(this.m_advanced);
            this.m_panel.Controls.Add(this.m_ok);
            this.m_panel.Controls.Add(this.m_cancel);
            resources.ApplyResources(this.m_panel, "m_panel");
            this.m_panel.Name = "m_panel";
            // 
            // m_advanced
            // 
            resources.ApplyResources(this.m_advanced, "m_advanced");
            this.m_advanced.Name = "m_advanced";
            this.m_advanced.UseVisualStyleBackColor = true;
            // 
            // PluginListItemDialog
            // 
            this.AcceptButton = this.m_ok;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.m_cancel;
            this.Controls.Add(this.m_panel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PluginListItemDialog";
            this.m_panel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region Regular Expressions

        /// <summary>
        /// Uri.CheckHostName returns IPv4 or IPv6 for addresses, which pass at once, and Unknown
        /// for strings that cannot be a host, which fail. Other host types go through the domain
        /// pattern.
        /// </summary>
        public static bool IsValidDomainNameOrIP(string name)
        {
            UriHostNameType type = System.Uri.CheckHostName(name);
            if ((type == UriHostNameType.IPv4) || (type == UriHostNameType.IPv6))
                return true;
            else if (type == UriHostNameType.Unknown)
                return false;
            // If name doesn't look an address, check if it passes the ValidDomain check.
            return IsValidDomainName(name);
        }

        /// <summary>
        /// Returns if the given string is valid domain name or not
        /// </summary>
        /// <param name="domain"></param>
        /// <remarks>
        /// This will consider 'abc' as a valid domain.
        /// </remarks>
        public static bool IsValidDomainName(string domain)
        {
            // Each label is 1 to 63 letters, digits or hyphens, and cannot start or end with a
            // hyphen. Labels are separated by single dots with no trailing dot, and the whole name
            // may be at most 255 characters.
            string pattern = @"^(([a-zA-Z0-9]([a-zA-Z0-9\-]{0,61}[a-zA-Z0-9])?)\.)*([A-Za-z0-9]([A-Za-z0-9\-]{0,61}[A-Za-z0-9])?)$";
            return (Regex.IsMatch(domain, pattern)) && !(domain.Length > 255);
        }

        public static bool IsValidDomainNameWithWildcard(string domain)
        {
            // A whole label may be "*", so "*.corp.local" passes, but "a*b" fails because '*'
            // cannot share a label with other characters.
            string pattern = @"^((([a-zA-Z0-9]([a-zA-Z0-9\-]{0,61}[a-zA-Z0-9])?)|\*)\.)*(([A-Za-z0-9]([A-Za-z0-9\-]{0,61}[A-Za-z0-9])?)|\*)$";
            return (Regex.IsMatch(domain, pattern)) && !(domain.Length > 255);
        }

        public static bool IsValidExchangeServer(string input)
        {
            // Anything after the first '/' is dropped, so "mail.host/owa" checks "mail.host". A
            // slash at index 0 leaves the string whole.
            var strChkSlash = input.IndexOf('/');
            return IsValidDomainNameOrIP(strChkSlash > 0 ? input.Substring(0, strChkSlash) : input);
        }

        /// <summary>
        /// Returns if given string is valid package or not based on Android Package Name spec
        /// </summary>
        /// <param name="name"></param>
        public static bool IsValidPackageName(string name)
        {
            // Requires one or more word-character segments joined by single dots. \w also accepts
            // digits and underscores, so "1a.b_c" passes while "a..b" and "a." fail.
            Regex regName = new Regex("^[\\w]{1,}(\\.{1}[\\w]{1,}){0,}$");
            return (regName.IsMatch(name));
        }

        public static bool IsValidPackageNameWithWildcard(string name)
        {
            // Rejects a leading '*' or '?' and any doubled "**" or "??". A mixed pair such as "*?"
            // is not rejected by this check.
            if (name.StartsWith("*") || name.StartsWith("?") || name.Contains("**") || name.Contains("??"))
            {
                return false;
            }
            // * and ? are reserved chars
            Regex regName = new Regex("^[\\?\\.\\*\\w]+$");
            return (regName.IsMatch(name));
        }

        /// <summary>
        /// Returns if given is valid port or not
        /// </summary>
        public static bool IsValidPort(string input)
        {
            int port = 0;
            bool isValid = false;
            if (Int32.TryParse(input, out port))
            {
                if ((port > 0) && (port <= 65535))
                {
                    isValid = true;
                }
            }
            return isValid;
        }

        /// <summary>
        /// Returns if given is valid port range or not
        /// </summary>
        public static bool IsValidPortRange(string input)
        {
            // In "low-high", both ends must be valid ports and low must be strictly less than
            // high, so "80-443" passes and "80-80" fails. Splitting into at most two parts sends
            // "1-2-3" to IsValidPort as "2-3", which fails.
            bool isValid = true;
            if (input.Contains('-'))
            {
                var ports = input.Split(new[] { '-' }, 2);
                foreach (string port in ports)
                {
                    if (IsValidPort(port) == false)
                    {
                        isValid = false;
                        break;
                    }
                }
                if(isValid)
                    isValid = Convert.ToInt32(ports[0]) < Convert.ToInt32(ports[1]);
            }
            else
            {
                isValid = IsValidPort(input);
            }
            return isValid;
        }

        /// <summary>
        /// Returns if given is valid IP Range or not
        /// </summary>
        public static bool IsValidIPRange(string input)
        {
            // Both ends of "a-b" must be IP addresses; unlike IsValidPortRange, the two ends are
            // not compared.
            bool isValid = true;
            if (input.Contains('-'))
            {
                var ipAdds = input.Split(new[] { '-' }, 2);
                foreach (string ip in ipAdds)
                {
                    if (IsValidIP(ip) == false)
                    {
                        isValid = false;
                        break;
                    }
                }
            }
            else
            {
                isValid = IsValidIP(input);
            }
            return isValid;
        }

        /// <summary>
        /// Returns if given is valid ip or not
        /// </summary>
        public static bool IsValidIP(string input)
        {
            // Only literal IPv4 or IPv6 addresses pass; host names are rejected.
            UriHostNameType type = System.Uri.CheckHostName(input);
            if ((type == UriHostNameType.IPv4) || (type == UriHostNameType.IPv6))
                return true;
            else
                return false;
        }

        #endregion
    }
}
