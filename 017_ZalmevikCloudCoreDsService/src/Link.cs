namespace Zalmevik.Cloud.Core.DsService
{
    /// <summary>
    /// Link.
    /// </summary>
    internal class Link
    {
        /// <summary>
        /// Link attribute.
        /// </summary>
        public string Attribute { get; private set; }
        /// <summary>
        /// Backlink attribute.
        /// </summary>
        public string BacklinkAttribute { get; private set; }
        /// <summary>
        /// Flag that indicates whether recursive link.
        /// </summary>
        public bool Recursive { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="attribute">Attribute name.</param>
        /// <param name="backLinkAttribute">Backlink attribute name.</param>
        /// <param name="recursive">Recursive flag.</param>
        public Link(string attribute, string backLinkAttribute, bool recursive)
        {
            // All three values are set only here, because the setters are private. A Link cannot
            // be changed after it is built, so it can be shared between callers.
            Attribute = attribute;
            BacklinkAttribute = backLinkAttribute;
            Recursive = recursive;
        }
    }
}
