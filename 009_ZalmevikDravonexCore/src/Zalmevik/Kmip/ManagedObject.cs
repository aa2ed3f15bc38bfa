/*
 * A mutable record of public fields, with no behavior or validation.
 */
using System;

namespace Zalmevik.Kmip
{
    public class ManagedObject
    {
        public string ID;
        public string Name;
        public byte[] Data;
        public DateTime CreateDate;
        public string Asi;
    }
}
