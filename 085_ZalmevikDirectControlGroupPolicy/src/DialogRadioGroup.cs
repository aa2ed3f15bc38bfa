/*
 * Adapts a group of radio buttons as a dialog control whose value is the value attribute of the
 * checked button. It registers itself with the parent dialog, selects a button from loaded data,
 * checks the current value against the dialog's conflict rules, and writes it back into the field
 * dictionary when available. Enabled and visible conditions behave as for the other dialog
 * controls: InitializeValueChangedListener attaches handlers to the controls they name, and each
 * button's CheckedChanged calls NotifyValueChanged so dependants re-evaluate. No script validation
 * takes place for this control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Linq;

using Zalmevik.DirectControl.Util;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
     class DialogRadioGroup : RadioGroup, IDialogControl
     {
          public DialogRadioGroup(Dialog dialog, XmlElement node, XmlNamespaceManager nsmgr) : base(node, nsmgr)
          {
               // Visible reads false while a parent is hidden, so the requested visibility is
               // tracked in m_visible from the start.
               m_visible = Visible;

               InitializeComponent();

               m_parentDialog = dialog;
               m_parentDialog.AddValuedControl(m_node, this); 
               m_enabledCondition = Condition.LoadDialogCondition(node, Dialog.EnabledConditionName, nsmgr);
               m_visibleCondition = Condition.LoadDialogCondition(node, Dialog.VisibleConditionName, nsmgr);
          }

          /// <summary>
          /// m_buttons is already filled by the base constructor, which runs before this one.
          /// Checking one button unchecks another, so a single selection change can raise
          /// CheckedChanged, and notify, twice.
          /// </summary>
          private void InitializeComponent()
          {
               foreach (var b in m_buttons)
               {
                    b.CheckedChanged += new System.EventHandler(ButtonCheckedChanged);
               }
          }

          #region IDialogControl
          public bool ControlVisible
          {
               get
               {
                    return m_visible;
               }
               set
               {
                    // Only a hidden-to-visible transition re-runs the enabled condition, so a
                    // control shown after its inputs changed starts in the correct enabled state.
                    bool changeVisibility = (m_visible != value);
                    Visible = m_visible = value;
                    if (value && changeVisibility)          // changed from hidden to visible
                    {
                         if (m_enabledCondition != null)    // notify value-changed to enable sub-listening
                              EnabledRequiredControlValueChanged(this, EventArgs.Empty);
                    }
               }
          }

          public void LoadData()
          {
               using (m_uiLock.Acquire())
               {
                    SetDefault();
               }
          }

          /// <summary>
          /// A missing valueid leaves the current selection; a value matching no button also leaves
          /// it unchanged.
          /// </summary>
          public void LoadData(Dictionary<string, FieldData> data)
          {
               using (m_uiLock.Acquire())
               {
                    string valueid = m_node.GetAttribute(Dialog.ValueidAttribute);
                    if (data.ContainsKey(valueid))
                    {
                         string curValue = data[valueid].Value;
                         SelectItem(curValue);
                    }
               }
          }

          /// <summary>
          /// There is no required check here; an unavailable group passes and writes nothing, and a
          /// conflict returns false without moving focus.
          /// </summary>
          public bool ValidateData(Dictionary<string, string> data)
          {
               if (!IsAvailable)
                    return true;

               string valueid = m_node.GetAttribute(Dialog.ValueidAttribute);
               string passValue = GetValue();

               // check conflictWith
               if (!m_parentDialog.ValidateNoConflict(valueid, passValue, m_initialValue))
                    return false;

               if (data != null)
                    data[valueid] = passValue;

               return true;
          }

          /// <summary>
          /// Always succeeds; no validation script is evaluated for radio groups.
          /// </summary>
          public bool RunScript(Dictionary<string, string> data)
          {
               return true;
          }

          /// <summary>
          /// Removing first means a disabled or hidden group leaves no entry for its valueid, while
          /// an available group writes the selected button's value.
          /// </summary>
          public void ApplyData(Dictionary<string, FieldData> data)
          {
               string valueid = m_node.GetAttribute(Dialog.ValueidAttribute);
               if (data.ContainsKey(valueid))
               {
                    data.Remove(valueid);
               }

               if (!IsAvailable)
                    return;

               string curValue = GetValue();
               data[valueid] = new FieldData(curValue, false);
          }

          /// <summary>
          /// Returns the value names each condition listens to, keyed by condition name, for the
          /// container to merge. Calling it again adds duplicate subscriptions.
          /// </summary>
          public Dictionary<string, List<string>> InitializeValueChangedListener()
          {
               Dictionary<string, List<string>> listened = new Dictionary<string, List<string>>();

               // initialize control enabled value-changed reaction
               if (m_enabledCondition != null)
               {
                    var enabledRequiredControls = m_parentDialog.GetAllValuedControls(m_enabledCondition.RequiredValueNames);
                    foreach (IValuedControl ctl in enabledRequiredControls)
                    {
                         ctl.ValueChanged += new System.EventHandler(EnabledRequiredControlValueChanged);
                    }
                    listened[Dialog.EnabledConditionName] = m_enabledCondition.RequiredValueNames.ToList();
               }

               // initialize control visible value-changed reaction
               if (m_visibleCondition != null)
               {
                    var visibleRequiredControls = m_parentDialog.GetAllValuedControls(m_visibleCondition.RequiredValueNames);
                    foreach (IValuedControl ctl in visibleRequiredControls)
                    {
                         ctl.ValueChanged += new System.EventHandler(VisibleRequiredControlValueChanged);
                    }
                    listened[Dialog.VisibleConditionName] = m_visibleCondition.RequiredValueNames.ToList();
               }

               return listened;
          }
          #endregion // IDialogControl

          public override bool IsAvailable
          {
               get
               {
                    return ControlEnabled && ControlVisible;
               }
          }

          /// <summary>
          /// Each button's Tag holds its XML element. The first button whose value attribute equals
          /// curValue under string.Compare, which is culture-sensitive and case-sensitive, is
          /// checked and the search stops.
          /// </summary>
          private void SelectItem(string curValue)
          {
               foreach (RadioButton b in m_buttons)
               {
                    if (string.Compare(curValue, (b.Tag as XmlElement).GetAttribute(Dialog.ValueAttribute)) == 0)
                    {
                         b.Checked = true;
                         return;
                    }
               }
          }

          private void ButtonCheckedChanged(object sender, EventArgs e)
          {
               NotifyValueChanged();
          }

          private void EnabledRequiredControlValueChanged(object sender, EventArgs e)
          {
               Dictionary<string, IValuedControl> requiredControls
                    = m_parentDialog.GetRequiredValuedControls(m_enabledCondition.RequiredValueNames);
               ControlEnabled = m_enabledCondition.Evaluate(requiredControls);
          }

          private void VisibleRequiredControlValueChanged(object sender, EventArgs e)
          {
               Dictionary<string, IValuedControl> requiredControls
                    = m_parentDialog.GetRequiredValuedControls(m_visibleCondition.RequiredValueNames);
               // Setting ControlVisible also re-evaluates the enabled condition on a
               // hidden-to-visible change.
               ControlVisible = m_visibleCondition.Evaluate(requiredControls);
          }

          readonly Dialog m_parentDialog;
          readonly Condition m_enabledCondition;
          readonly Condition m_visibleCondition;
          bool m_visible;
          readonly string m_initialValue = string.Empty;
     }
}
