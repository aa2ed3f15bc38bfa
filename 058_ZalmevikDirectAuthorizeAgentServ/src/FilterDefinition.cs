using System;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// A rule pairs each file attribute with an operator string held beside it, for example
    /// FileName with FileNameOperator. The class itself never checks that an operator is set
    /// whenever its value is set, and it never checks the reverse either, so code that compares a
    /// file against a rule has to handle either member of a pair being null.
    /// </summary>
    internal class FilterDefinition : ICloneable
    {
        #region File info

        /// <summary>
        /// File type
        /// </summary>
        public string FileType { get; set; }

        /// <summary>
        /// File name
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// FileName operator
        /// </summary>
        public string FileNameOperator { get; set; }

        /// <summary>
        /// File Path
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// File Path operator
        /// </summary>
        public string PathOperator { get; set; }

        /// <summary>
        /// File Arguments
        /// </summary>
        public string Argument { get; set; }

        /// <summary>
        /// File Arguments operator
        /// </summary>
        public string ArgumentOperator { get; set; }

        /// <summary>
        /// CompanyName
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// CompanyName operator
        /// </summary>
        public string CompanyNameOperator { get; set; }

        /// <summary>
        /// FileDescription
        /// </summary>
        public string FileDescription { get; set; }

        /// <summary>
        /// FileDescription operator
        /// </summary>
        public string FileDescriptionOperator { get; set; }

        /// <summary>
        /// ProductName
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// ProductName operator
        /// </summary>
        public string ProductNameOperator { get; set; }

        /// <summary>
        /// ProductVersion
        /// </summary>
        public string ProductVersion { get; set; }

        /// <summary>
        /// ProductVersion operator
        /// </summary>
        public string ProductVersionOperator { get; set; }

        /// <summary>
        /// FileVersion
        /// </summary>
        public string FileVersion { get; set; }

        /// <summary>
        /// FileVersion operator
        /// </summary>
        public string FileVersionOperator { get; set; }

        /// <summary>
        /// File Hash
        /// </summary>
        public string FileHash { get; set; }

        /// <summary>
        /// File Hash operator
        /// </summary>
        public string FileHashOperator { get; set; }

        /// <summary>
        /// Owner
        /// </summary>
        public string Owner { get; set; }

        /// <summary>
        /// Owner operator
        /// </summary>
        public string OwnerOperator { get; set; }

        /// <summary>
        /// Publisher
        /// </summary>
        public string Publisher { get; set; }

        /// <summary>
        /// Publisher operator
        /// </summary>
        public string PublisherOperator { get; set; }

        /// <summary>
        /// SerialNumber
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// SerialNumber operator
        /// </summary>
        public string SerialNumberOperator { get; set; }

        /// <summary>
        /// Assembly ExecutionLevel
        /// </summary>
        public string ExecutionLevel { get; set; }

        /// <summary>
        /// ExecutionLevel operator
        /// </summary>
        public string ExecutionLevelOperator { get; set; }
        #endregion

        /// <summary>
        /// Clone method
        /// </summary>
        public FilterDefinition Clone()
        {
            // Returns a new instance on every call, never this, so changing the copy leaves the
            // original rule unchanged.
            ICloneable me = this;
            // Casting through the ICloneable interface is required: calling Clone() directly on
            // this would bind to this public overload and recurse without end.
            return (FilterDefinition)me.Clone();
        }
        #region ICloneable methods

        /// <summary>
        /// Explicit implementation, so callers holding a FilterDefinition get the typed Clone()
        /// above and only ICloneable callers see the object-returning form.
        /// </summary>
        object ICloneable.Clone()
        {
            // Every property is copied one by one, so a property added to the class is left null
            // in copies until it is also listed here. Because all members are strings, which are
            // immutable, this shallow copy still behaves like an independent copy: changing a
            // field on the clone never changes the source. A null field stays null in the clone.
            return new FilterDefinition
            {
                FileType = this.FileType,
                FileName = this.FileName,
                FileNameOperator = this.FileNameOperator,
                Path = this.Path,
                PathOperator = this.PathOperator,
                Argument = this.Argument,
                ArgumentOperator = this.ArgumentOperator,
                CompanyName = this.CompanyName,
                CompanyNameOperator = this.CompanyNameOperator,
                FileDescription = this.FileDescription,
                FileDescriptionOperator = this.FileDescriptionOperator,
                ProductName = this.ProductName,
                ProductNameOperator = this.ProductNameOperator,
                ProductVersion = this.ProductVersion,
                ProductVersionOperator = this.ProductVersionOperator,
                FileVersion = this.FileVersion,
                FileVersionOperator = this.FileVersionOperator,
                FileHash = this.FileHash,
                FileHashOperator = this.FileHashOperator,
                Owner = this.Owner,
                OwnerOperator = this.OwnerOperator,
                Publisher = this.Publisher,
                PublisherOperator = this.PublisherOperator,
                SerialNumber = this.SerialNumber,
                SerialNumberOperator = this.SerialNumberOperator,
                ExecutionLevel = this.ExecutionLevel,
                ExecutionLevelOperator = this.ExecutionLevelOperator
            };
        }

        #endregion
    }
}
