/*
 * Converts values in both directions between the Jint script engine and CLR objects, and carries
 * JSON across that boundary. ConvertToClr walks a script value recursively, turning arrays into
 * List<object>, objects into DataEntity and whole-number doubles into int or long.
 * ConvertToInstance walks a CLR value the other way, with ConvertDE and ConvertToArray handling
 * entities and sequences. JsonParse and JsonStringify go through DataEntity and Newtonsoft.Json
 * with the shared s_jsonSettings, so both directions write dates and enums the same way.
 */
using Jint;
using Jint.Native;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Dravonex.Core.Exceptions;
using System.Reflection;
using Newtonsoft.Json.Converters;
using Zalmevik.Dravonex.Core.Encryption;

namespace Zalmevik.Dravonex.Data
{
    public static class ClrConverter
    {
        /// <summary>
        /// Dates use the Microsoft \/Date(...)\/ form and enums are written by name rather than
        /// number; both JSON methods below use these settings.
        /// </summary>
        public static readonly JsonSerializerSettings s_jsonSettings = new JsonSerializerSettings()
        {
            DateFormatHandling = DateFormatHandling.MicrosoftDateFormat,
            Converters = new List<JsonConverter>()
            {
                new StringEnumConverter()
            },
        };

        /// <summary>
        /// Types are compared exactly, so the first matching branch decides the result, and a
        /// script type not listed here ends in ArgumentException.
        /// </summary>
        public static object ConvertToClr(JsInstance jsInstance)
        {
            if (jsInstance == null) return null;

            // A wrapped CLR object is handed back as it is, without conversion.
            if (jsInstance.IsClr)
                return jsInstance.Value;

            var jst = jsInstance.GetType();
            if (jst == typeof(JsUndefined)) return null;

            if (jst == typeof(JsNull)) return null;

            if (jst == typeof(JsArray))
            {
                return ConvertToClr((JsArray)jsInstance);
            }

            if (jst == typeof(JsBoolean) || jst == typeof(JsString) || jst == typeof(JsNumber) || jst == typeof(JsDate) || jst == typeof(JsError))
            {
                object obj = jsInstance.Value;
                // Script numbers are doubles, so whole values are narrowed. For example, 3.0
                // becomes int 3, while 5000000000.0 fails the int comparison and becomes long
                // 5000000000. Values such as 2.5 or NaN stay doubles.
                if (obj is double)
                {
                    var d = (double)obj;
                    int i = (int)d;
                    if (i == d)
                        return i;
                    long l = (long)d;
                    if (l == d)
                        return l;
                }
                return obj;
            }

            if (jst == typeof(JsObject))
            {
                // A JsObject whose value is a string is returned as that string instead of being
                // walked as properties.
                if (jsInstance.Value is String)
                    return jsInstance.Value.ToString();
                return ConvertToClr((JsObject)jsInstance);
            }

            throw new ArgumentException(string.Format("Type {0} is unexpected", jsInstance.GetType().FullName));
        }

        public static List<object> ConvertToClr(JsArray jsArray)
        {
            var output = new List<object>();
            // Elements are converted recursively and appended in the order GetKeys yields them,
            // and the keys themselves are dropped.
            foreach (var key in jsArray.GetKeys())
            {
                var jsValue = jsArray[key];
                object clrValue = ConvertToClr(jsValue);
                output.Add(clrValue);
            }
            return output;
        }

        public static DataEntity ConvertToClr(JsObject jsObject)
        {
            var output = new DataEntity();

            foreach (var key in jsObject.GetKeys())
            {
                // Keys reached through the prototype are skipped, so only own properties reach the
                // DataEntity.
                if (jsObject.HasOwnProperty(key))
                {
                    var jsValue = jsObject[key];
                    object clrValue = ConvertToClr(jsValue);
                    output.Set(key, clrValue);
                }
            }
            return output;
        }

        public static JsArray ConvertToArray(JintEngine jint, IEnumerable<object> input)
        {
            var jsArray = jint.Global.ArrayClass.New();
            int j = 0;
            foreach (var value in input)
            {
                // Indexes run from 0 in enumeration order, one for each input item.
                jsArray.put(j++, ConvertToInstance(jint, value));
            }
            return jsArray;
        }

        public static JsObject ConvertDE(JintEngine jint, DataEntity de)
        {
            var obj = jint.Global.ObjectClass.New();

            // Each value goes through ConvertToInstance, which comes back here for nested
            // entities, so whole trees are converted.
            foreach (var kv in de.Properties)
            {
                var valueToPut = ConvertToInstance(jint, kv.Value);
                obj[kv.Key] = valueToPut;
            }

            return obj;
        }

        public static JsInstance ConvertToInstance(JintEngine jint, object obj)
        {
            try
            {
                if (obj == null)
                    return JsNull.Instance;

                var objType = obj.GetType();
                if (objType.IsSubclassOf(typeof(JsInstance)))
                {
                    return (JsInstance)obj;
                }
                else if (objType == typeof(string) || objType.IsEnum || objType == typeof(SafeString))
                {
                    return jint.Global.StringClass.New(obj.ToString());
                }
                else if (objType == typeof(DateTime))
                {
                    return jint.Global.DateClass.New((DateTime)obj);
                }
                else if (objType == typeof(Int32) || objType == typeof(Int64) || objType == typeof(Int16) || objType == typeof(Single) || objType == typeof(double))
                {
                    return jint.Global.NumberClass.New(Convert.ToDouble(obj));
                }
                else if (objType == typeof(Boolean))
                {
                    return jint.Global.BooleanClass.New((Boolean)obj);
                }
                else if (typeof(DataEntity).IsAssignableFrom(objType))
                {
                    // DataEntity is tested before IDictionary and the sequence checks, so an
                    // entity is handled by ConvertDE.
                    return ConvertDE(jint, (DataEntity)obj);
                }
                else if (typeof(IDictionary).IsAssignableFrom(objType))
                {
                    JsObject jsObj = jint.Global.ObjectClass.New();

                    var dict = obj as IDictionary;
                    foreach (DictionaryEntry kv in dict)
                    {
                        jsObj[kv.Key.ToString()] = ConvertToInstance(jint, kv.Value);
                    }
                    return jsObj;
                }
                else if (typeof(IEnumerable<object>).IsAssignableFrom(objType))
                {
                    // Through covariance, IEnumerable<object> matches sequences of reference types
                    // such as List<DataEntity>. Lists of value types such as List<int> do not
                    // match, which is why the branches below cast their items to object first.
                    var arr = (IEnumerable<object>)obj;

                    return ConvertToArray(jint, arr);
                }
                else if (objType == typeof(List<int>))
                {
                    return ConvertToArray(jint, ((List<int>)obj).Cast<object>());
                }
                else if (objType == typeof(List<long>))
                {
                    return ConvertToArray(jint, ((List<long>)obj).Cast<object>());
                }
                else if (typeof(IList).IsAssignableFrom(objType))
                {
                    return ConvertToArray(jint, ((IList)obj).Cast<object>());
                }
                else
                {
                    // Any other object becomes a plain script object built from its public
                    // readable instance properties and its public fields that are not readonly,
                    // each converted recursively.
                    JsObject jsObj = jint.Global.ObjectClass.New();
                    var type = obj.GetType();

                    foreach (var prop in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    {
                        if (prop.CanRead)
                        {
                            jsObj[prop.Name] = ConvertToInstance(jint, prop.GetValue(obj, null));
                        }
                    }

                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                    {
                        if (!field.IsInitOnly)
                        {
                            jsObj[field.Name] = ConvertToInstance(jint, field.GetValue(obj));
                        }
                    }
                    return jsObj;
                }
            }
            catch (Exception e)
            {
                // Any failure during conversion, including in nested values, is rethrown as
                // ArgumentException whose message carries the object's text and the inner
                // exception's text.
                throw new ArgumentException(String.Format("Failed to convert object to 'natural' js: {0}" + e.ToString(), obj.ToString()));
            }
        }

        public static object JsonParse(JintEngine jint, string json)
        {
            // Null input gives a CLR null, not JsNull.
            if (json == null)
                return null;

            // The JSON is deserialized into a DataEntity, which needs an object at the top, so an
            // array is wrapped first. For example, "[1,2]" becomes "{x:[1,2]}" and the x entry is
            // read back as a sequence. Only the first character is checked.
            if (json.Length > 0 && json[0] == '[')
            {
                json = "{x:" + json + "}";

                DataEntity objTmp = JsonConvert.DeserializeObject<DataEntity>(json, s_jsonSettings);
                var arr = objTmp.Get<IEnumerable<object>>("x");
                return ConvertToArray(jint, arr);
            }
            else
            {
                DataEntity de = JsonConvert.DeserializeObject<DataEntity>(json, s_jsonSettings);
                return ConvertDE(jint, de);
            }
        }

        public static string JsonStringify(JintEngine jint, JsObject jsobj)
        {
            // A null object serializes to the literal text null.
            if (jsobj == null)
                return "null";

            string jsonstr;
            // Arrays serialize as a JSON list, while other objects go through a DataEntity, so
            // whole-number values come out as integers.
            if (jsobj is JsArray)
            {
                List<object> array = ConvertToClr(jsobj as JsArray);
                jsonstr = JsonConvert.SerializeObject(array, s_jsonSettings);
            }
            else
            {
                var de = ConvertToClr(jsobj);
                jsonstr = JsonConvert.SerializeObject(de, s_jsonSettings);
            }
            return jsonstr;
        }
    }
}
