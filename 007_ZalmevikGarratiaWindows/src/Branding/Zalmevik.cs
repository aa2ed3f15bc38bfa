namespace Zalmevik
{
	/// <summary>
	/// Anchor of the branding resources (Branding/Zalmevik.resx, embedded as
	/// "Zalmevik.Resources"), read through Zalmevik.Garratia.Windows.Branding.Resources.
	/// </summary>
	internal class Resources
	{
	}
}
