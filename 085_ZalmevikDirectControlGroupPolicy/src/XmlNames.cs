namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    /// <summary>
    /// Element, attribute and condition names of the template schema (Schema/Schema.xsd) that the
    /// controls read.
    /// </summary>
    internal static class XmlNames
    {
        // conditions
        public new const string Equals = "equals";
        public const string NotEquals = "notequals";
        public const string Contains = "contains";
        public const string NotContains = "notcontains";

        // elements
        public const string Listitem = "listitem";

        // attributes
        public const string Text = "text";
        public const string Value = "value";
        public const string Default = "default";
        public const string Selected = "selected";
        public const string Editable = "editable";
        public const string Required = "required";
        public const string Sort = "sort";
        public const string Min = "min";
        public const string Max = "max";
        public const string Spin = "spin";
        public const string Width = "width";
        public const string DecimalPlaces = "decimalplaces";
    }
}
