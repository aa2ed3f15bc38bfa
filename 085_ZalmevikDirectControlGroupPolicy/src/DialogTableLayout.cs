/*
 * Lays out checkbox, dropdown list, edit text, numeric and text children from an XML element in an
 * inherited table panel, and acts as one dialog control over them. It does not register itself as
 * a valued control; it forwards data loading, validation, scripts and applying to its children in
 * document order. Its own enabled and visible conditions never change its reported state, which is
 * always true. Instead their setters push the result down to every child and, when switching on,
 * re-notify the sources of the children's own conditions so each child settles on its own result.
 * The listener map needed for that re-notification is filled only by
 * InitializeValueChangedListener.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.Linq;

using Zalmevik.DirectControl.Util;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
     class DialogTableLayout : TableLayout, IDialogControl
     {
          public DialogTableLayout(Dialog dialog, XmlElement node, XmlNamespaceManager nsmgr, Script commonScript, int standardWidth)
               : base(node, nsmgr, commonScript)
          {
               // The table's visibility lives on the inner panel, so the flag starts from
               // panel.Visible.
               m_visible = panel.Visible;

               m_parentDialog = dialog;
               m_enabledCondition = Condition.LoadDialogCondition(node, Dialog.EnabledConditionName, nsmgr);
               m_visibleCondition = Condition.LoadDialogCondition(node, Dialog.VisibleConditionName, nsmgr);
               // load and initialize the controls from node
               InitializeUIControls(standardWidth);
          }

          private void InitializeUIControls(int standardWidth)
          {
               this.SuspendLayout();

               // Width left after the panel's margin and padding and this control's padding; for
               // example standardWidth 400 with margins 3 each side and no padding leaves 394. No
               // scroll bar width is subtracted.
               int controlWidth = standardWidth - panel.Margin.Left - panel.Margin.Right - panel.Padding.Left - panel.Padding.Right - Padding.Left - Padding.Right;
               // Only the width is capped; the existing maximum height is kept.
               panel.MaximumSize = new Size(controlWidth, panel.MaximumSize.Height);

               // iterate each child
               foreach (XmlNode node in m_node.ChildNodes)
               {
                    XmlElement childNode = node as XmlElement;
                    if (childNode != null)
                    {
                         // subcontrol
                         switch (childNode.Name)
                         {
                              case "checkbox":
                                   {
                                        DialogCheckBox checkbox = new DialogCheckBox(m_parentDialog, childNode, m_nsmgr);
                                        m_dialogControls.Add(checkbox);
                                        // Each control goes into m_dialogControls for data and
                                        // state forwarding and into the table for layout; only
                                        // labels are added to the layout alone.
                                        AddControl(checkbox);
                                   }
                                   break;

                              case "dropdownlist":
                              {
                                   // Child controls receive the full standardWidth, not the
                                   // narrower width used for the panel cap.
                                   DialogDropDownList dropdownList = new DialogDropDownList(m_parentDialog, childNode, m_nsmgr, m_commonScript, standardWidth);
                                   m_dialogControls.Add(dropdownList);
                                   AddControl(dropdownList);
                              }
                              break;

                              case "edittext":
                              {
                                   DialogEditText edittext = new DialogEditText(m_parentDialog, childNode, m_nsmgr, m_commonScript, standardWidth);
                                   m_dialogControls.Add(edittext);
                                   AddControl(edittext);
                              }
                              break;

                              case "numeric":
                              {
                                   DialogNumeric numeric = new DialogNumeric(m_parentDialog, childNode, m_nsmgr, m_commonScript);
                                   m_dialogControls.Add(numeric);
                                   AddControl(numeric);
                              }
                              break;

                              case "text":
                              {
                                   Label text = new Label();
                                   text.AutoSize = true;
                                   text.UseMnemonic = false;
                                   text.Text = childNode.GetAttribute(Dialog.TextAttribute);
                                   text.Margin = new Padding(0, 8, 3, 0); // align the text to base line of the editbox/combobox
                                   // Labels are not in m_dialogControls, so enabled and visible
                                   // pushes skip them; they hide only when the whole panel hides.
                                   AddControl(text);
                              }
                              break;

                              default:
                                   break;
                         }
                    }
               }

               this.ResumeLayout(false);
          }

          #region IDialogControl
          /// <summary>
          /// Reporting true means container checks such as the page's ApplyData ordering always
          /// treat the table as available.
          /// </summary>
          public bool ControlEnabled
          {
               get
               {
                    // never disabled for dropdownlist, listbox, checkbox
                    //           radiogroup, groupbox, tablelayout, text
                    return true;
               }
               // Pushing a value to every child can enable a child whose own condition is false.
               // Re-notifying the sources the children listen to, only when enabling and only once
               // listeners exist, lets each child re-evaluate and turn itself back off.
               set
               {
                    // somewhere subcontrol can be enabled based on its enabled condition
                    foreach (var ctl in m_dialogControls)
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

          public bool ControlVisible
          {
               get
               {
                    // never invisible for dropdownlist, listbox, checkbox
                    //           radiogroup, groupbox, tablelayout, text
                    return true;
               }
               // The panel and every child take the new value; when showing, the visible-condition
               // sources are re-notified so children with their own visible condition re-evaluate
               // it.
               set
               {
                    // hide the table layout and all subcontrols
                    panel.Visible = m_visible = value;

                    // somewhere subcontrol can be visible based on its visible condition
                    foreach (var ctl in m_dialogControls)
                    {
                         ctl.ControlVisible = value;
                    }

                    if (value && m_valueChangedProperties.ContainsKey(Dialog.VisibleConditionName))
                    {
                         var valueChangedControls
                              = m_parentDialog.GetAllValuedControls(m_valueChangedProperties[Dialog.VisibleConditionName]);
                         foreach (IValuedControl ctl in valueChangedControls)
                         {
                              ctl.NotifyValueChanged();
                         }
                    }
               }
          }

          public void LoadData()
          {
               foreach (var ctl in m_dialogControls)
               {
                    ctl.LoadData();
               }
          }

          public void LoadData(Dictionary<string, FieldData> data)
          {
               foreach (var ctl in m_dialogControls)
               {
                    ctl.LoadData(data);
               }
          }

          /// <summary>
          /// Stops at the first child that fails; earlier children may already have written into
          /// data.
          /// </summary>
          public bool ValidateData(Dictionary<string, string> data)
          {
               foreach (var ctl in m_dialogControls)
               {
                    if (!ctl.ValidateData(data))
                         return false;
               }

               return true;
          }

          /// <summary>
          /// Same early stop as ValidateData: later children's scripts are not run once one fails.
          /// </summary>
          public bool RunScript(Dictionary<string, string> data)
          {
               foreach (var ctl in m_dialogControls)
               {
                    if (!ctl.RunScript(data))
                         return false;
               }

               return true;
          }

          public void ApplyData(Dictionary<string, FieldData> data)
          {
               // OrderBy sorts false before true and keeps document order within each group, so
               // unavailable children remove their keys first and available ones write last; if
               // two children share a valueid, the available child's value is the one left.
               foreach (var ctl in m_dialogControls.OrderBy(c => c.ControlEnabled && c.ControlVisible))
               {
                    ctl.ApplyData(data);
               }
          }

          /// <summary>
          /// Returns only this table's own condition names; children's maps are merged into
          /// m_valueChangedProperties and not passed up, so repeated value names can appear in a
          /// list.
          /// </summary>
          public Dictionary<string, List<string>> InitializeValueChangedListener()
          {
               Dictionary<string, List<string>> listened = new Dictionary<string, List<string>>();

               // initialize control enabled value-changed reaction
               if (m_enabledCondition != null)
               {
                    foreach (IValuedControl ctl in m_parentDialog.GetAllValuedControls(m_enabledCondition.RequiredValueNames))
                    {
                         ctl.ValueChanged += new System.EventHandler(EnabledRequiredControlValueChanged);
                    }
                    listened[Dialog.EnabledConditionName] = m_enabledCondition.RequiredValueNames.ToList();
               }

               // initialize control visible value-changed reaction
               if (m_visibleCondition != null)
               {
                    foreach (IValuedControl ctl in m_parentDialog.GetAllValuedControls(m_visibleCondition.RequiredValueNames))
                    {
                         ctl.ValueChanged += new System.EventHandler(VisibleRequiredControlValueChanged);
                    }
                    listened[Dialog.VisibleConditionName] = m_visibleCondition.RequiredValueNames.ToList();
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
               // Assigning ControlEnabled cascades to all children and re-notifies their sources
               // when the result is true.
               ControlEnabled = m_enabledCondition.Evaluate(requiredControls);
          }

          private void VisibleRequiredControlValueChanged(object sender, EventArgs e)
          {
               Dictionary<string, IValuedControl> requiredControls
                    = m_parentDialog.GetRequiredValuedControls(m_visibleCondition.RequiredValueNames);
               ControlVisible = m_visibleCondition.Evaluate(requiredControls);
          }

          readonly Dialog m_parentDialog;
          readonly List<IDialogControl> m_dialogControls = new List<IDialogControl>();
          /// <summary>
          /// Maps a condition name to the value names the children's conditions depend on; it stays
          /// empty until InitializeValueChangedListener runs, so earlier enabled or visible pushes
          /// re-notify nothing.
          /// </summary>
          readonly Dictionary<string, List<string>> m_valueChangedProperties = new Dictionary<string, List<string>>();
          /// <summary>
          /// Null when the node defines no such condition, in which case no handler is attached.
          /// </summary>
          readonly Condition m_enabledCondition;
          readonly Condition m_visibleCondition;
          bool m_visible;
     }
}
