/*
 * Base for discovery code that runs a JavaScript source in a Jint engine, calls its functions and
 * converts values across the boundary. The constructor stores the script and configures the
 * engine. A subclass then calls Initialize, which registers the helper functions and runs the
 * script once so that its functions exist, before CallFunction is used. Results come back as
 * JsInstance values and are turned into DataEntity objects, marshalled types or lists of them, and
 * any shape other than the expected one throws.
 */
using System;
using System.Collections.Generic;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Utilities;
using Jint;
using Jint.Native;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Server.Common.Discovery
{
    public abstract class DiscoveryJint
    {
        protected const string None = "<none>";

        private readonly string m_script;

        protected JintEngine m_jint;

        protected abstract void DebugFormat(string format, params object[] args);

        /// <summary>
        /// Rejects a null or whitespace script. The engine gets CLR access and a statement cap of
        /// maxStatements, but no script runs until Initialize is called.
        /// </summary>
        protected DiscoveryJint(string script, int maxStatements)
        {
            Contract.IsNotNullOrWhitespace(script, "script");
            m_script = script;
            m_jint = new Jint.JintEngine();
            m_jint.DisableSecurity();
            m_jint.AllowClr = true;
            m_jint.MaxStatements = maxStatements;
        }

        protected void Initialize()
        {
            // Functions are registered before the script runs so that top-level script code can
            // already call them.
            SetFunctions();
            m_jint.Run(m_script);
        }

        /// <summary>
        /// Subclasses can override this to add functions; calling the base method keeps the three
        /// shown here available to the script.
        /// </summary>
        protected virtual void SetFunctions()
        {
            m_jint.SetFunction("discoveryDnToCanonicalName", discoveryDnToCanonicalName);
            m_jint.SetFunction("stringify", stringify);
            m_jint.SetFunction("notYet", notYet);
        }

        /// <summary>
        /// Logs the input, then returns the canonical name built from the DN in lowercase. Any
        /// failure, including a blank dn, is logged and rethrown so the error reaches the script
        /// call.
        /// </summary>
        private JsInstance discoveryDnToCanonicalName(string dn)
        {
            try
            {
                DebugFormat("discoveryDnToCanonicalName: dn = {0}", (dn ?? None));
                Contract.IsNotNullOrWhitespace(dn, "dn");
                var cn = (new DistinguishedName(dn)).ToCanonicalName().ToLowerInvariant();
                return ConvertToInstance(cn);
            }
            catch (Exception e)
            {
                DebugFormat("discoveryDnToCanonicalName: caught exception: {0}", e);
                throw;
            }
        }

        private string stringify(JsObject jsobj)
        {
            if (null == jsobj)
            {
                return "<null>";
            }
            return ClrConverter.JsonStringify(m_jint, jsobj);
        }

        /// <summary>
        /// Always hands the script JavaScript false.
        /// </summary>
        private JsInstance notYet()
        {
            bool notYet = false;
            return ConvertToInstance(notYet);
        }

        protected JsInstance ConvertToInstance(object arg)
        {
            return ClrConverter.ConvertToInstance(m_jint, arg);
        }

        protected T CallFunction<T>(string functionName, params object[] args) where T : class, new()
        {
            // Each CLR argument is converted into a JsInstance before the call.
            var args1 = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                args1[i] = ConvertToInstance(args[i]);
            }
            var returnValue = m_jint.CallFunction(functionName, args1);
            if (null == returnValue)
            {
                return null;
            }
            // The CLR doesn't convert Jint JsInstance objects to CLR data types -- we must do this manually
            if (returnValue is JsInstance)
            {
                return ConvertToClr<T>((JsInstance)returnValue);
            }
            // A result that is not a JsInstance must already be a T; anything else throws with its
            // type in the message.
            var obj = returnValue as T;
            if (null == obj)
            {
                throw new Exception(string.Format("Unimplemented return value marshalling type: {0}", returnValue.GetType()));
            }
            return obj;
        }

        protected T ConvertToClr<T>(JsInstance instance) where T : class, new()
        {
            var obj = ClrConverter.ConvertToClr(instance);
            if (null == obj)
            {
                return null;
            }
            var dataEntityObj = obj as DataEntity;
            if (null == dataEntityObj)
            {
                throw new Exception(string.Format("Expected obj to be DataEntity, not {0}", obj.GetType()));
            }
            // When T is DataEntity the object is returned as it is; otherwise it is marshalled
            // into a new T.
            return (typeof(T) == typeof(DataEntity)) ? (T)(object)dataEntityObj : dataEntityObj.MarshalTo<T>();
        }

        protected List<T> ConvertToClrList<T>(JsInstance instance) where T : class, new()
        {
            var list = ClrConverter.ConvertToClr(instance);
            if (null == list)
            {
                return null;
            }
            var returnList = list as List<object>;
            if (null == returnList)
            {
                throw new Exception(string.Format("Expected list to be List<object>, not {0}", list.GetType()));
            }
            var convertedList = new List<T>();
            // Every element must be a DataEntity. The first one that is not throws, and the partly
            // built list is dropped.
            foreach (var obj in returnList)
            {
                var dataEntityObj = obj as DataEntity;
                if (null == dataEntityObj)
                {
                    throw new Exception(string.Format("Expected dataEntityObj to be DataEntity, not {0}", obj.GetType()));
                }
                var convertedObj = (typeof(T) == typeof(DataEntity)) ? (T)(object)dataEntityObj : dataEntityObj.MarshalTo<T>();
                convertedList.Add(convertedObj);
            }
            return convertedList;
        }

        protected List<T> ConvertToClrStructList<T>(JsInstance instance) where T : struct
        {
            var list = ClrConverter.ConvertToClr(instance);
            if (null == list)
            {
                return null;
            }
            var returnList = list as List<object>;
            if (null == returnList)
            {
                throw new Exception(string.Format("Expected list to be List<object>, not {0}", list.GetType()));
            }
            var convertedList = new List<T>();
            foreach (var obj in returnList)
            {
                // The type pattern needs the boxed value to be exactly T, so with T = long an
                // element boxed as int throws instead of being widened.
                switch (obj)
                {
                    case T structObj:
                        convertedList.Add(structObj);
                        break;

                    default:
                        throw new Exception(string.Format("Expected object to be list of {0}, not {1}", typeof(T), obj.GetType()));
                }
            }
            return convertedList;
        }
    }
}
