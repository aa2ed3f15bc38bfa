// Stand-in for Jint 0.x's JintEngine (old Jint API): its Global object's value factories, which
// the Dravonex CLR/script value converter calls, and running a script with CLR functions set into
// it, which the connector's discovery scripts use. The script itself runs in the served Jint 2.x.
extern alias jint2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jint.Native;
using Js2 = jint2::Jint;

namespace Jint
{
    public class JintEngine
    {
        public JintEngine()
        {
            Global = new JsGlobal();
        }

        public JsGlobal Global { get; private set; }

        private Js2.Engine m_engine;
        private bool m_securityDisabled;

        /// <summary>
        /// Script access to CLR types; Jint 2.x has no code access security of its own, so this only
        /// records the choice.
        /// </summary>
        public void DisableSecurity()
        {
            m_securityDisabled = true;
        }

        public bool SecurityDisabled => m_securityDisabled;

        public bool AllowClr { get; set; }

        /// <summary>
        /// 0 means no limit.
        /// </summary>
        public int MaxStatements { get; set; }

        /// <summary>
        /// The engine is made on first use, with the options set until then.
        /// </summary>
        private Js2.Engine Engine
        {
            get
            {
                if (m_engine == null)
                {
                    m_engine = new Js2.Engine(options =>
                    {
                        if (MaxStatements > 0)
                            options.MaxStatements(MaxStatements);
                        if (AllowClr)
                            options.AllowClr();
                    });
                }
                return m_engine;
            }
        }

        /// <summary>
        /// Runs the script; returns the value of its last statement.
        /// </summary>
        public object Run(string script)
        {
            var engine = Engine.Execute(script);
            return FromJs(engine.GetCompletionValue());
        }

        /// <summary>
        /// Makes a CLR delegate callable from the script under the name: script arguments are converted
        /// to the delegate's parameter types, and its return value back to a script value.
        /// </summary>
        public JintEngine SetFunction(string name, Delegate function)
        {
            ParameterInfo[] parameters = function.Method.GetParameters();
            Engine.SetValue(name, new jint2::Jint.Runtime.Interop.ClrFunctionInstance(Engine, (thisObject, arguments) =>
            {
                var clrArguments = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                    clrArguments[i] = ToClr(i < arguments.Length ? arguments[i] : Js2.Native.JsValue.Undefined, parameters[i].ParameterType);
                try
                {
                    return ToJs(function.DynamicInvoke(clrArguments));
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }
            }, parameters.Length));
            return this;
        }

        /// <summary>
        /// Puts a CLR value into the script under the name; an object's public members (those
        /// marked [JintCallable] by the callers) are then callable from the script.
        /// </summary>
        public JintEngine SetParameter(string name, object value)
        {
            Engine.SetValue(name, ToJs(value));
            return this;
        }

        /// <summary>
        /// Calls a function the script defined; the result comes back as a script value (JsInstance).
        /// </summary>
        public object CallFunction(string name, params object[] args)
        {
            return FromJs(Engine.Invoke(name, args.Select(a => (object)ToJs(a)).ToArray()));
        }

        private Js2.Native.JsValue ToJs(object value)
        {
            if (value == null || value is JsNull)
                return Js2.Native.JsValue.Null;
            if (value is JsUndefined)
                return Js2.Native.JsValue.Undefined;
            if (value is JsArray array)
            {
                var result = Engine.Array.Construct(new Js2.Native.JsValue[0]);
                foreach (string key in array.GetKeys())
                    result.Put(key, ToJs(array[key]), false);
                return result;
            }
            if (value is JsString || value is JsNumber || value is JsBoolean || value is JsDate || value is JsError)
                return Js2.Native.JsValue.FromObject(Engine, ((JsInstance)value).Value);
            if (value is JsObject obj)
            {
                if (obj.Value != null)
                    return Js2.Native.JsValue.FromObject(Engine, obj.Value);
                var result = Engine.Object.Construct(new Js2.Native.JsValue[0]);
                foreach (string key in obj.GetKeys())
                    result.Put(key, ToJs(obj[key]), false);
                return result;
            }
            if (value is JsInstance instance)
                return Js2.Native.JsValue.FromObject(Engine, instance.Value);
            return Js2.Native.JsValue.FromObject(Engine, value);
        }

        private JsInstance FromJs(Js2.Native.JsValue value)
        {
            if (value == null || value.IsUndefined())
                return JsUndefined.Instance;
            if (value.IsNull())
                return JsNull.Instance;
            if (value.IsBoolean())
                return new JsBoolean(value.AsBoolean());
            if (value.IsNumber())
                return new JsNumber(value.AsNumber());
            if (value.IsString())
                return new JsString(value.AsString());
            if (value.IsDate())
                return new JsDate(value.AsDate().ToDateTime());
            if (value.IsArray())
            {
                var array = new JsArray();
                var source = value.AsArray();
                var length = (uint)source.Get("length").AsNumber();
                for (uint i = 0; i < length; i++)
                    array.put((int)i, FromJs(source.Get(i.ToString())));
                return array;
            }
            if (value.IsObject())
            {
                var source = value.AsObject();
                if (source is jint2::Jint.Runtime.Interop.IObjectWrapper wrapper)
                    return new JsObject(wrapper.Target);
                var obj = new JsObject();
                foreach (var property in source.GetOwnProperties().ToList())
                {
                    var propertyValue = property.Value.Value;
                    if (propertyValue != null)
                        obj[property.Key] = FromJs(propertyValue);
                }
                return obj;
            }
            return new JsObject(value.ToObject());
        }

        private object ToClr(Js2.Native.JsValue value, Type type)
        {
            if (typeof(JsInstance).IsAssignableFrom(type))
            {
                var instance = FromJs(value);
                return type.IsInstanceOfType(instance) ? instance : (instance is JsNull || instance is JsUndefined ? null : instance);
            }
            if (value.IsNull() || value.IsUndefined())
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            object clr = value.ToObject();
            if (clr == null || type.IsInstanceOfType(clr))
                return clr;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (clr is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                return Convert.ChangeType(clr, target, System.Globalization.CultureInfo.InvariantCulture);
            if (target.IsArray && clr is object[] items)
            {
                var element = target.GetElementType();
                var typed = Array.CreateInstance(element, items.Length);
                for (int i = 0; i < items.Length; i++)
                    typed.SetValue(items[i] is IConvertible ? Convert.ChangeType(items[i], element, System.Globalization.CultureInfo.InvariantCulture) : items[i], i);
                return typed;
            }
            return clr;
        }
    }

    /// <summary>
    /// Marks the methods of a CLR object that scripts given the object call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class JintCallableAttribute : Attribute
    {
    }
}
