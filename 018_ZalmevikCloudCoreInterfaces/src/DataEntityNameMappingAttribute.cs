/*
 * Property attribute that records one data-entity name, fixed at construction and exposed
 * read-only.
 */
using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    [AttributeUsage( AttributeTargets.Property )]
    public class DataEntityNameMappingAttribute : Attribute
    {
        public string MappedDataEntityName{ get; private set; }
        public DataEntityNameMappingAttribute( string name ) {MappedDataEntityName = name;}
    }
}
