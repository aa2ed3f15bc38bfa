using Zalmevik.DirectControl.GroupPolicy.API;
using System;
using System.Collections.Generic;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
	/// <summary>
	/// Interface IDialogControl represents the operations defined on dialog controls.
	/// </summary>
	internal interface IDialogControl
	{
		/// <summary>
		/// Enabled and visible states that conditions on other controls' values can switch.
		/// </summary>
		bool ControlEnabled { get; set; }
		bool ControlVisible { get; set; }

		/// <summary>
		/// Load controls' value based on existing policy
		/// </summary>
		void LoadData();

		/// <summary>
		/// Load controls' value based on property data
		/// </summary>
		/// <param name="data">Data.</param>
		void LoadData(Dictionary<string, FieldData> data);

		/// <summary>
		/// Validate the input data of the control. If invalid data found, prompt the error and return false
		/// </summary>
		/// <param name="data">Data.</param>
		bool ValidateData(Dictionary<string, string> data);

		/// <summary>
		/// Run the validation script of the control, prompt the error and return false if fail
		/// </summary>
		/// <param name="data">Data.</param>
		bool RunScript(Dictionary<string, string> data);

		/// <summary>
		/// Applies input data to policy.
		/// </summary>
		/// <param name="data">Data.</param>
		void ApplyData(Dictionary<string, FieldData> data);

		/// <summary>
		/// Initialize event linsteners for value changed.
		/// </summary>
		Dictionary<string, List<string>> InitializeValueChangedListener();
	}

	/// <summary>
	/// Control that reads and writes the registry key of a policy page directly, unlike
	/// IDialogControl, which works on field data dictionaries.
	/// </summary>
	internal interface IPageControl
	{
		bool ControlEnabled { get; set; }
		bool ControlVisible { get; set; }

		/// <summary>
		/// Load controls' value based on existing policy
		/// </summary>
		/// <param name="regKey">Register key.</param>
		void LoadData(RegistryKey regKey);

		/// <summary>
		/// Validate the input data of the control. If invalid data found, prompt the error and return false
		/// </summary>
		/// <param name="data">Data.</param>
		bool ValidateData(Dictionary<string, string> data);

		/// <summary>
		/// Run the validation script of the control, prompt the error and return false if fail
		/// </summary>
		/// <param name="regKey">Register key.</param>
		/// <param name="data">Data.</param>
		bool RunScript(RegistryKey regKey, Dictionary<string, string> data);

		/// <summary>
		/// Applies input data to policy.
		/// </summary>
		/// <param name="regKey">Register key.</param>
		/// <param name="state">State.</param>
		void ApplyData(RegistryKey regKey, PolicyState state);

		/// <summary>
		/// Initialize event linsteners for value changed.
		/// </summary>
		Dictionary<string, List<string>> InitializeValueChangedListener();
	}

	/// <summary>
	/// Control whose value other controls can watch through ValueChanged and test in enable or
	/// visible conditions.
	/// </summary>
	internal interface IValuedControl
	{
		/// <summary>
		/// Delegat to handle value changed
		/// </summary>
		event EventHandler ValueChanged;

		/// <summary>
		/// Gets a value indicating whether the value can be read.
		/// </summary>
		bool IsAvailable { get; }

		/// <summary>
		/// Notifies the value changed.
		/// </summary>
		void NotifyValueChanged();

		/// <summary>
		/// Check if the value of the control satisfies the inout condition
		/// </summary>
		/// <param name="value"> Value </param>
		/// <param name="conditionType"> Condition type 'equal' or 'contains' </param>
		bool CheckIfValueSatisfies(string value, string conditionType);
	}
}
