/*
 * Wraps a numeric up-down field as a dialog control that registers with its parent dialog, loads
 * and validates its value, and writes its text back into the field dictionary. Validation is a
 * required check, then the dialog's conflict check, then an optional XML validation script run in
 * a script engine that is built once and kept. Enabled and visible conditions read from the node
 * are re-evaluated whenever a control they depend on raises ValueChanged. Those handlers are
 * attached only by InitializeValueChangedListener, so every control a condition names must be
 * constructed and registered first. Edits to the field call NotifyValueChanged, so controls whose
 * conditions depend on this one re-evaluate.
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
     class DialogNumeric : Numeric, IDialogControl
     {
          public DialogNumeric(Dialog dialog, XmlElement node, XmlNamespaceManager nsmgr, Script commonScript) : base(node, nsmgr, commonScript)
          {
               // Visible reads false while any parent is hidden, so the state this control was
               // asked to have is kept in its own m_visible flag, captured before anything else
               // runs.
               m_visible = Visible;

               InitializeComponent();

               m_parentDialog = dialog;
               // Registers under this control's XML node at construction, so it already exists
               // when any control later wires its condition listeners.
               m_parentDialog.AddValuedControl(m_node, this);
               // A null result means the node has no such condition; every later use checks for
               // null first.
               m_enabledCondition = Condition.LoadDialogCondition(node, Dialog.EnabledConditionName, nsmgr);
               m_visibleCondition = Condition.LoadDialogCondition(node, Dialog.VisibleConditionName, nsmgr);
          }

          private void InitializeComponent()
          {
               this.numericUpDown.ValueChanged += new System.EventHandler(NumericUpDownValueChanged);
               this.numericUpDown.TextChanged += new System.EventHandler(NumericUpDownTextChanged);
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
                    // Only a hidden-to-visible transition re-evaluates the enabled condition, so
                    // the control shows with a state computed from current values; setting true
                    // when already visible does nothing extra.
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
          /// A missing valueid, or a value ConvertToDecimal cannot turn into a number, leaves the
          /// field unchanged. A number outside the up-down's Minimum..Maximum range makes the Value
          /// setter throw ArgumentOutOfRangeException.
          /// </summary>
          public void LoadData(Dictionary<string, FieldData> data)
          {
               using (m_uiLock.Acquire())
               {
                    string valueid = m_node.GetAttribute(Dialog.ValueidAttribute);
                    if (data.ContainsKey(valueid))
                    {
                         string curValue = data[valueid].Value;
                         decimal? v = (decimal?)ConvertToDecimal(curValue);
                         if (v != null)
                         {
                              numericUpDown.Value = (decimal)v;
                              // Text is rebuilt from Value because ValidateData, RunScript and
                              // ApplyData all read Text rather than Value.
                              numericUpDown.Text = numericUpDown.Value.ToString();
                         }
                    }
               }
          }

          /// <summary>
          /// An unavailable control passes and writes nothing; data may be null for a check that
          /// records no values.
          /// </summary>
          public bool ValidateData(Dictionary<string, string> data)
          {
               if (!IsAvailable)
                    return true;

               if (!CheckRequired())
                    return false;

               // m_initialValue is never reassigned in this class, so the conflict check always
               // receives its initializer as the initial value.
               string valueid = m_node.GetAttribute(Dialog.ValueidAttribute);
               string passValue = numericUpDown.Text;

               // check conflictWith
               if (!m_parentDialog.ValidateNoConflict(valueid, passValue, m_initialValue))
               {
                    numericUpDown.Focus();
                    return false;
               }

               if (data != null)
                    data[valueid] = numericUpDown.Text;

               return true;
          }

          /// <summary>
          /// Returns true when the control is unavailable or the node has no validation element;
          /// otherwise a false script result shows its message and moves focus here.
          /// </summary>
          public bool RunScript(Dictionary<string, string> data)
          {
               if (!IsAvailable)
                    return true;

               try
               {
                    XmlElement validationNode = (XmlElement)m_node.SelectSingleNode(Loader.AddPrefix(Dialog.ValidationNodeName), m_nsmgr);
                    if (validationNode != null)
                    {
                         XmlElement methodNode = (XmlElement)validationNode.SelectSingleNode(Loader.AddPrefix(Dialog.MethodNodeName), m_nsmgr);

                         // run the script
                         if (m_engine == null)
                              m_engine = TemplatePolicy.CreateScriptEngine(validationNode, m_nsmgr, m_commonScript);
                         string msg = string.Empty;
                         if (!TemplatePolicy.RunDialogValidationScript(m_engine, methodNode, numericUpDown.Text, data, ref msg))
                         {
                              Zalmevik.DirectControl.Util.MessageBox.ShowWarning(msg);
                              numericUpDown.Focus();
                              return false;
                         }
                    }
               }
               catch (Exception)
               {
                    numericUpDown.Focus();
                    throw;  // throw again and main UI will catch the error
               }

               return true;
          }

          /// <summary>
          /// The old entry is removed first, so a disabled or hidden control leaves no value for
          /// its valueid, and an available one replaces it with its current text.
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

               string curValue = numericUpDown.Text;
               data[valueid] = new FieldData(curValue, false);
          }

          /// <summary>
          /// Subscribes to the controls the conditions name and returns, per condition name, the
          /// value names listened to, so containers can later re-notify those sources. Calling it
          /// twice subscribes twice.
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
                    // Uses the tracked visible flag, not Visible, so a control inside a hidden
                    // container still counts as available if its own flag is set.
                    return ControlEnabled && ControlVisible;
               }
          }

          private void NumericUpDownValueChanged(object sender, EventArgs e)
          {
               NotifyValueChanged();
          }

          /// <summary>
          /// Text changes notify too, so typing updates dependants before the value is committed;
          /// one edit can notify more than once.
          /// </summary>
          private void NumericUpDownTextChanged(object sender, EventArgs e)
          {
               NotifyValueChanged();
          }

          /// <summary>
          /// Re-evaluates against the current values of all required controls, not only the sender.
          /// </summary>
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
               // Assigning through ControlVisible also re-runs the enabled condition when this
               // makes the control visible.
               ControlVisible = m_visibleCondition.Evaluate(requiredControls);
          }

          readonly Dialog m_parentDialog;
          readonly Condition m_enabledCondition;
          readonly Condition m_visibleCondition;
          bool m_visible;
          readonly string m_initialValue = string.Empty;
     }
}
