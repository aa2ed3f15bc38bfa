/*
 * Both methods throw NotImplementedException for every input, so no binary formatter serialization
 * happens here; the Obsolete attributes flag any call to them at build time.
 */
namespace Zalmevik.Dravonex.Core
{
    using System;

    /// <summary>
    /// Provides a method to serialize and deserialize an object using the binary formatter
    /// </summary>
    public sealed class BinarySerializer
    {
        /// <summary>
        /// Never returns a value, so callers need a different serializer.
        /// </summary>
        [Obsolete("You Probably Dont Want This: https://media.blackhat.com/bh-us-12/Briefings/Forshaw/BH_US_12_Forshaw_Are_You_My_Type_WP.pdf")]
        public static string InsecureSerialize<T>(T graph)
        {
            throw new NotImplementedException("No binary formatter based serializer available");
        }

        [Obsolete("You Probably Dont Want This: https://media.blackhat.com/bh-us-12/Briefings/Forshaw/BH_US_12_Forshaw_Are_You_My_Type_WP.pdf" )]
        public static T InsecureDeSerialize<T>(string base64EncodedStr)
        {
            throw new NotImplementedException("No binary formatter based serializer available");
        }
    }
}
