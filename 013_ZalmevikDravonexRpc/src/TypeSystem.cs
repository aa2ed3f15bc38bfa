using System;
using System.Text;
using System.Collections.Generic;

namespace Zalmevik.Dravonex.Rpc
{
    /// <summary>
    /// Normalizes assembly-qualified type names exchanged between the sides of a call by keeping
    /// the type name and assembly name and dropping version, culture and public key details.
    /// </summary>
    public class TypeSystem
    {
        /// <summary>
        /// Returns the normalized assembly-qualified name of the specified Type.
        /// </summary>
        /// <param name="type">Type to map to string</param>
        /// <returns>Normalized name, or null if the type has no assembly-qualified name.</returns>
        public static string GetTypeName(Type type)
        {
            return Neutralize(type.AssemblyQualifiedName);
        }

        /// <summary>
        /// Returns the .NET Type for the passed in type name, after normalizing the name.
        /// </summary>
        /// <param name="typeName">Name of type to map (should be in assembly-qualified form)</param>
        /// <returns>Type object for type or null if not found</returns>
        public static Type GetType(string typeName)
        {
            return Type.GetType(Neutralize(typeName));
        }

        /// <summary>
        /// Returns true if the inputs are equal.
        /// </summary>
        /// <param name="type1">Left type</param>
        /// <param name="type2">Right type</param>
        /// <returns>True if types are the same, false otherwise</returns>
        public static bool Equals(String type1, String type2)
        {
            return StringComparer.Ordinal.Equals(Neutralize(type1), Neutralize(type2));
        }

        /// <summary>
        /// Null and empty both give null, so Equals treats them as the same name.
        /// </summary>
        private static string Neutralize(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            StringBuilder neutralize = new StringBuilder();

            using (IEnumerator<char> e = typeName.GetEnumerator())
            {
                NeutralizeTypeName(e, neutralize);
            }

            return neutralize.ToString();
        }

        private static void NeutralizeTypeName(IEnumerator<char> typeName, StringBuilder neutralize)
        {
            uint discard = 2;

            while (typeName.MoveNext())
            {
                char value = typeName.Current;

                switch (value)
                {
                    // The bracket is dropped once the assembly part is being skipped, but the
                    // nested text is still copied.
                    case '[':
                        if (discard > 0) neutralize.Append(value);
                        NeutralizeArrayTypeName(typeName, neutralize);
                        break;
                    case ']':
                        // end of an inner (generic) type so we're done
                        neutralize.Append(']');
                        return;
                    case ',':
                        // The first comma is kept and separates type from assembly; the second
                        // starts version details and nothing after it is kept.
                        if (discard > 0) discard--;
                        if (discard <= 0) break;
                        neutralize.Append(value);
                        break;
                    default:
                        if (discard > 0) neutralize.Append(value);
                        break;
                }
            }
        }

        /// <summary>
        /// Copies characters up to the closing ']' and hands each nested '[' to NeutralizeTypeName
        /// with a fresh count of 2. Example: "List`1[[System.Int32, mscorlib, Version=...]],
        /// mscorlib" becomes "List`1[[System.Int32, mscorlib]], mscorlib".
        /// </summary>
        private static void NeutralizeArrayTypeName(IEnumerator<char> typeName, StringBuilder neutralize)
        {
            while (typeName.MoveNext())
            {
                char value = typeName.Current;
                neutralize.Append(value);
                if (value == ']')
                {
                    break;
                }

                if (value == '[')
                {
                    // nested type name
                    NeutralizeTypeName(typeName, neutralize);
                }
            }
        }
    }
}
