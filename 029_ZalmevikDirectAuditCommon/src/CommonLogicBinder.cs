/*
 * Restricts binary deserialization to a fixed allow-list: BindToType strips the first version
 * token from the requested type name and compares it with the equally stripped full names of
 * Hashtable, PersistedConnection, and List and ReadOnlyCollection of PersistedConnection. On a
 * match it returns the local Type. The assembly name appears only in the error message, and any
 * other name ends in a SerializationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zalmevik.DirectAudit.Common
{
    public class CommonLogicBinder : SerializationBinder
    {
        private const string VERSION = "Version";

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type resultType;
            string resultTypeName = RemoveVersionInfo(typeName);

            // Checks run in this order and the first match wins; matching is exact, case-sensitive
            // string equality after version stripping.
            if (FoundType(typeof(Hashtable), resultTypeName, out resultType))
            {
                return resultType;
            }

            if(FoundType(typeof(Logic.PersistedConnection), resultTypeName, out resultType))
            {
                return resultType;
            }

            if (FoundType(typeof(List<Logic.PersistedConnection>), resultTypeName, out resultType))
            {
                return resultType;
            }

            if (FoundType(typeof(System.Collections.ObjectModel.ReadOnlyCollection<Logic.PersistedConnection>), resultTypeName, out resultType))
            {
                return resultType;
            }

            throw new SerializationException(string.Format("{0},{1} is not a permitted type for deserialization", typeName, assemblyName));
        }

        /// <summary>
        /// Cuts the first "Version" (any case) through its next comma, e.g. "X, Asm, Version=v,
        /// Culture=neutral" becomes "X, Asm,  Culture=neutral"; with no comma after it the name is
        /// returned unchanged.
        /// </summary>
        private string RemoveVersionInfo(string fullName)
        {
            string processedName = fullName;
            int posVersion = fullName.IndexOf(VERSION, StringComparison.OrdinalIgnoreCase);
            if (posVersion > -1)
            {
                int posComma = fullName.IndexOf(",", posVersion);
                if (posComma > -1 && posVersion < posComma)
                {
                    processedName = fullName.Remove(posVersion, posComma - posVersion + 1);
                }
            }
            return processedName;
        }

        private bool FoundType(Type type, string expectTypeName, out Type resultType)
        {
            resultType = null;
            bool hasFound = false;
            if (RemoveVersionInfo(type.FullName) == expectTypeName)
            {
                resultType = type;
                hasFound = true;
            }
            return hasFound;
        }
    }
}
