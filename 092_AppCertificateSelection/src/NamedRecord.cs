/*
 * Defines a sealed IndexedItem subtype whose constructor forwards an index and name to the base.
 */
namespace App.CertificateSelection
{
	internal sealed class NamedRecord : IndexedItem
	{
		public NamedRecord(int index, string name) : base(index, name) { }
	}
}
