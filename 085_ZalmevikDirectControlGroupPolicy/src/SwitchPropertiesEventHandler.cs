
namespace Zalmevik.DirectControl.GroupPolicy.UI
{
	/// <summary>
	/// Delegate method for switching properties
	/// </summary>
	public delegate void SwitchPropertiesEventHandler(object sender, bool next);
}
