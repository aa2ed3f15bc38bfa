/*
 * Holds a string value together with a flag marking it encrypted, and returns the bare value when
 * converted to text.
 */
namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    internal class FieldData
    {
        public string Value { get; private set; }

        public bool Encrypted { get; private set; }

        public FieldData(string value, bool encrypted = false)
        {
            Value = value;
            Encrypted = encrypted;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
