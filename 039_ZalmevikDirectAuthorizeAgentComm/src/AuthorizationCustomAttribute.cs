/*
 * Turns a JSON document of the form {"CustomAttributes":[{"Name":...,"Value":...}]} into
 * name/value pairs. ParseString deserializes it with DataContractJsonSerializer through
 * JsonStringToJsonObject, groups the values by name without regard to case while normalizing line
 * breaks, and then yields one immutable AuthorizationCustomAttribute per stored value. A failure
 * anywhere in parsing leaves the result empty rather than partial.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
   public class AuthorizationCustomAttribute
   {
      [DataContract]
      private class SerializableCustomAttributes
      {
         [DataMember]
         public SerializableCustomAttribute[] CustomAttributes { get; set; }
      }

      [DataContract]
      private class SerializableCustomAttribute
      {
         [DataMember(IsRequired = true)]
         public string Name { get; set; }

         [DataMember(IsRequired = true)]
         public string Value { get; set; }
      }

      /// <summary>
      /// Intermediate form: every line break is first collapsed to this and then expanded back to
      /// Environment.NewLine.
      /// </summary>
      private const string CUSTOMATTR_VALUE_NEWLINE = "\n";

      /// <summary>
      /// Lazy iterator: nothing is parsed until the result is enumerated. Values are gathered in a
      /// dictionary inside the try/catch first, because C# forbids yield return inside a try block
      /// that has a catch clause. Names that differ only in case, such as "Dept" and "dept", share
      /// one entry keyed by the first spelling seen, and values under a name keep their input
      /// order.
      /// </summary>
      internal static IEnumerable<AuthorizationCustomAttribute> ParseString(string source)
      {
         // returns nothing if failed to parse xml string
         Dictionary<string, List<string>> retValue = new Dictionary<string, List<string>>(
                  StringComparer.OrdinalIgnoreCase);
         retValue.Clear();

         if (!string.IsNullOrEmpty(source))
         {
            // parses Json string

            try
            {
               SerializableCustomAttributes customAttributes = JsonStringToJsonObject<SerializableCustomAttributes>(source);

               if (customAttributes != null && customAttributes.CustomAttributes != null)
               {
                  foreach (SerializableCustomAttribute customAttribute in customAttributes.CustomAttributes)
                  {
                     if (!retValue.ContainsKey(customAttribute.Name))
                     {
                        retValue.Add(
                                 customAttribute.Name,
                                 new List<string>());
                     }

                     // A null Value becomes an empty string, so an entry with no value still
                     // yields an attribute.
                     string value = customAttribute.Value ?? string.Empty;

                     // XmlSerializer or JSON may convert the newline character.
                     // If the value is "line1\r\nline2", it may be converted into "line1\r\r\nline2"
                     // or "line1\nline2" while serialization then deserialization.
                     // Replaces it back to Environment.NewLine before parsing.
                     value = value.Replace(Environment.NewLine, CUSTOMATTR_VALUE_NEWLINE);
                     // Two passes: where Environment.NewLine is "\r\n", "a\nb" stays "a\nb" in the
                     // first pass and becomes "a\r\nb" in the second, while "a\r\nb" goes to
                     // "a\nb" and back. Both inputs end as "a\r\nb"; where NewLine is "\n",
                     // neither pass changes anything.
                     value = value.Replace(CUSTOMATTR_VALUE_NEWLINE, Environment.NewLine);

                     retValue[customAttribute.Name].Add(value);
                  }
               }
            }
            catch (Exception e)
            {
               Log.Warning("Failed to parse custom attribute xml, returns no custom attribute at all.", e);
               // Drops anything gathered before the failure, so that a bad entry, such as one
               // whose null Name makes the dictionary throw, produces no attributes at all instead
               // of a partial list.
               retValue.Clear();
            }
         }

         foreach (KeyValuePair<string, List<string>> pair in retValue)
         {
            foreach (string value in pair.Value)
            {
               yield return new AuthorizationCustomAttribute(pair.Key, value);
            }
         }
      }

      /// <summary>
      /// Returns default(T), which is null for the classes used here, when the JSON cannot be
      /// deserialized. Only SerializationException is caught here, so other exceptions reach
      /// ParseString's catch. The Information log line runs only on that failure path, since
      /// success returns inside the try.
      /// </summary>
      private static T JsonStringToJsonObject<T>(string jsonValue)
      {
         try
         {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonValue)))
            {
               object o = ser.ReadObject(stream);
               return (T)o;
            }
         }
         catch (SerializationException se)
         {
            Log.Warning("Failed to parse custom attribute JSON string, returns no custom attribute at all.", se);
         }

         Log.Information("Unexpected JSON value: {0}", jsonValue);
         return default(T);
      }

      /// <summary>
      /// Private, so instances come only from ParseString; with the private setters below, an
      /// attribute cannot change after it is created.
      /// </summary>
      private AuthorizationCustomAttribute(string name, string value)
      {
         Name = name;
         Value = value;
      }

      public string Name { get; private set; }
      public string Value { get; private set; }
   }
}
