/*
 * Builds one page of a dialog from an XML page element, turning each recognised child element into
 * a dialog control stacked top-down in an auto-sizing, scrolling flow panel. Text elements become
 * plain labels, and unrecognised elements and non-element nodes are skipped. The page is itself a
 * dialog control and forwards data loading, validation, scripts and applying to its controls in
 * document order, stopping validation and scripts at the first failure.
 * InitializeValueChangedListener wires the page's enabled condition and collects the value names
 * its controls listen to, so enabling the page can re-notify those sources. It needs all controls
 * named by conditions to be constructed and registered with the dialog first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.Linq;

using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
     partial class DialogPage : UserControl, IDialogControl
     {
          public DialogPage(Dialog dialog, XmlElement dialogPageNode, XmlNamespaceManager nsmgr, Script commonScript, int standardWidth)
          {
               // The designer panel must exist before InitializeUIControls reads its margin and
               // padding and adds controls to it.
               InitializeComponent();

               m_parentDialog = dialog;
               m_dialogPageNode = dialogPageNode;
               m_nsmgr = nsmgr;
               m_commonScript = commonScript;
               m_dialogControls = new List<IDialogControl>();
               m_enabledCondition = Condition.LoadDialogCondition(dialogPageNode, Dialog.EnabledConditionName, nsmgr);

               InitializeUIControls(standardWidth);
          }

          public string Title { get; set; }
          /// <summary>
          /// Both bounds act on the inner flow panel; because it auto-sizes, they limit how far it
          /// grows before its AutoScroll takes over.
          /// </summary>
          public Size PanelMinimumSize { get { return panel.MinimumSize; } set { panel.MinimumSize = value; } }
          public Size PanelMaximumSize { get { return panel.MaximumSize; } set { panel.MaximumSize = value; } }

          /// <summary>
          /// Keeps the data list and the visual panel in step; labels bypass this, so they take
          /// part only in layout.
          /// </summary>
          private void AddDialogControl(IDialogControl control)
          {
               m_dialogControls.Add(control);
               panel.Controls.Add(control as Control);
          }

          private void InitializeUIControls(int standardWidth)
          {
               this.SuspendLayout();
               m_dialogControls.Clear();

               Title = Loader.GetTitleAttribute(m_dialogPageNode, m_nsmgr);

               // Reserves room for a vertical scroll bar; for example standardWidth 400, zero
               // padding and margins, and a 17-pixel scroll bar leave 383 for each sized control.
               int controlWidth = standardWidth - Padding.Left - Padding.Right - panel.Margin.Left - panel.Margin.Right - panel.Padding.Left - panel.Padding.Right - SystemInformation.VerticalScrollBarWidth;

               // iterate each child
               foreach (XmlNode node in m_dialogPageNode.ChildNodes)
               {
                    XmlElement childNode = node as XmlElement;
                    if (childNode != null)
                    {
                         // subcontrol
                         switch (childNode.Name)
                         {
                              case "edittext":
                              {
                                   DialogEditText edittext = new DialogEditText(m_parentDialog, childNode, m_nsmgr, m_commonScript, controlWidth);
                                   AddDialogControl(edittext);
                              }
                              break;

                              // Numeric, list box, check box and radio group controls receive no
                              // width and size themselves.
                              case "numeric":
                              {
                                   DialogNumeric numeric = new DialogNumeric(m_parentDialog, childNode, m_nsmgr, m_commonScript);
                                   AddDialogControl(numeric);
                              }
                              break;

                              case "dropdownlist":
                              {
                                   DialogDropDownList dropdownList = new DialogDropDownList(m_parentDialog, childNode, m_nsmgr, m_commonScript, controlWidth);
                                   AddDialogControl(dropdownList);
                              }
                              break;

                              case "listbox":
                              {
                                   DialogListBox listBox = new DialogListBox(m_parentDialog, childNode, m_nsmgr, m_commonScript);
                                   AddDialogControl(listBox);
                              }
                              break;

                              case "checkbox":
                              {
                                   DialogCheckBox checkbox = new DialogCheckBox(m_parentDialog, childNode, m_nsmgr);
                                   AddDialogControl(checkbox);
                              }
                              break;

                              case "groupbox":
                              {
                                   DialogGroupBox groupbox = new DialogGroupBox(m_parentDialog, childNode, m_nsmgr, m_commonScript, controlWidth);
                                   AddDialogControl(groupbox);
                              }
                              break;

                              case "radiogroup":
                              {
                                   DialogRadioGroup radiogroup = new DialogRadioGroup(m_parentDialog, childNode, m_nsmgr);
                                   AddDialogControl(radiogroup);
                              }
                              break;

                              case "tablelayout":
                              {
                                   DialogTableLayout tablelayout = new DialogTableLayout(m_parentDialog, childNode, m_nsmgr, m_commonScript, controlWidth);
                                   AddDialogControl(tablelayout);
                              }
                              break;

                              case "text":
                              {
                                   Label text = new Label();
                                   text.AutoSize = true;
                                   // With mnemonics off, an ampersand in the text is shown as
                                   // written instead of marking an access key.
                                   text.UseMnemonic = false;
                                   text.Text = Loader.GetTextAttribute(childNode, m_nsmgr);
                                   text.Margin = new Padding(0, 3, 3, 0);
                                   // The minimum width comes from standardWidth less the label's
                                   // own margins, e.g. 400 − 0 − 3 = 397, while the current
                                   // minimum height is kept.
                                   text.MinimumSize = new Size(standardWidth - text.Margin.Left - text.Margin.Right, text.MinimumSize.Height);
                                   panel.Controls.Add(text);
                              }
                              break;

                              default:
                                   break;
                         }
                    }
               }
               this.ResumeLayout(false);
               // Layout is suspended while the controls are added, and the panel is laid out once
               // after all of them are in place.
               panel.PerformLayout();
          }

          #region IDialogControl
          public bool ControlEnabled
          {
               get
               {
                    return panel.Enabled;
               }

               // Pushing the value down overrides each child's own enabled result. When enabling
               // after listeners exist, the sources of the children's enabled conditions are
               // re-notified so each child re-evaluates and turns off again if its condition is
               // false; disabling leaves everything off.
               set
               {
                    panel.Enabled = value;

                    // somewhere subcontrol can be enabled based on its enabled condition
                    foreach (IDialogControl ctl in m_dialogControls)
                    {
                         ctl.ControlEnabled = value;
                    }

                    if (value && m_valueChangedProperties.ContainsKey(Dialog.EnabledConditionName))
                    {
                         var valueChangedControls
                              = m_parentDialog.GetAllValuedControls(m_valueChangedProperties[Dialog.EnabledConditionName]);
                         foreach (IValuedControl ctl in valueChangedControls)
                         {
                              ctl.NotifyValueChanged();
                         }
                    }
               }
          }

          /// <summary>
          /// Pages report visible and ignore assignments, so availability checks on a page depend
          /// on its enabled state alone.
          /// </summary>
          public bool ControlVisible
          {
               get
               {
                    return true;
               }
               set
               {
                    // no operation, always visible
               }
          }

          public void LoadData()
          {
               foreach (IDialogControl ctl in m_dialogControls)
               {
                    ctl.LoadData();
               }
          }

          public void LoadData(Dictionary<string, FieldData> data)
          {
               foreach (IDialogControl ctl in m_dialogControls)
               {
                    ctl.LoadData(data);
               }
          }

          /// <summary>
          /// Returns at the first child that fails; children before it may already have written
          /// their values into data.
          /// </summary>
          public bool ValidateData(Dictionary<string, string> data)
          {
               foreach (IDialogControl ctl in m_dialogControls)
               {
                    if (!ctl.ValidateData(data))
                         return false;
               }

               return true;
          }

          public bool RunScript(Dictionary<string, string> data)
          {
               foreach (IDialogControl ctl in m_dialogControls)
               {
                    if (!ctl.RunScript(data))
                         return false;
               }

               return true;
          }

          /// <summary>
          /// OrderBy places false before true and keeps document order within each group, so
          /// unavailable children remove their keys before available ones write; where two children
          /// share a valueid, the available child's value remains.
          /// </summary>
          public void ApplyData(Dictionary<string, FieldData> data)
          {
               foreach (IDialogControl ctl in m_dialogControls.OrderBy(c => c.ControlEnabled && c.ControlVisible))
               {
                    ctl.ApplyData(data);
               }
          }

          /// <summary>
          /// Only the page's own condition names are returned; children's maps are merged into
          /// m_valueChangedProperties, which can hold repeated names, and are not passed up.
          /// Calling it twice doubles the subscriptions.
          /// </summary>
          public Dictionary<string, List<string>> InitializeValueChangedListener()
          {
               Dictionary<string, List<string>> listened = new Dictionary<string, List<string>>();

               // initialize page enabled value-changed reaction
               if (m_enabledCondition != null)
               {
                    var enabledRequiredControls = m_parentDialog.GetAllValuedControls(m_enabledCondition.RequiredValueNames);
                    foreach (IValuedControl ctl in enabledRequiredControls)
                    {
                         ctl.ValueChanged += new System.EventHandler(EnabledRequiredControlValueChanged);
                    }
                    listened[Dialog.EnabledConditionName] = m_enabledCondition.RequiredValueNames.ToList();
               }

               // initialize subcontrol value-changed reaction
               foreach (var ctl in m_dialogControls)
               {
                    foreach (var it in ctl.InitializeValueChangedListener())
                    {
                         if (!m_valueChangedProperties.ContainsKey(it.Key))
                              m_valueChangedProperties[it.Key] = new List<string>();
                         m_valueChangedProperties[it.Key].AddRange(it.Value);
                    }
               }

               return listened;
          }
          #endregion // IDialogControl

          private void EnabledRequiredControlValueChanged(object sender, EventArgs e)
          {
               Dictionary<string, IValuedControl> requiredControls
                    = m_parentDialog.GetRequiredValuedControls(m_enabledCondition.RequiredValueNames);
               // Assigning ControlEnabled cascades to every child and re-notifies their condition
               // sources when the result is true.
               ControlEnabled = m_enabledCondition.Evaluate(requiredControls);
          }

          readonly Dialog m_parentDialog;
          readonly XmlElement m_dialogPageNode;
          readonly XmlNamespaceManager m_nsmgr;
          readonly Script m_commonScript;
          readonly List<IDialogControl> m_dialogControls;
          /// <summary>
          /// Condition name mapped to the value names the children depend on; it is empty until
          /// InitializeValueChangedListener runs.
          /// </summary>
          readonly Dictionary<string, List<string>> m_valueChangedProperties = new Dictionary<string, List<string>>();
          /// <summary>
          /// Null when the page element has no enabled condition, in which case no handler is
          /// attached.
          /// </summary>
          readonly Condition m_enabledCondition;
     }
}
