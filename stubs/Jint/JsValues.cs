// Stand-in for Jint 0.x's script values (Jint.Native: JsInstance, JsObject, JsArray, JsString,
// JsNumber, JsBoolean, JsDate, JsError, JsNull, JsUndefined) and the Global constructors that make them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Jint.Native
{
    public abstract class JsInstance
    {
        /// <summary>
        /// The CLR value the instance carries (a string, double, bool, DateTime...), or null.
        /// </summary>
        public virtual object Value { get; set; }

        /// <summary>
        /// True for instances that wrap a CLR object handed to the script.
        /// </summary>
        public virtual bool IsClr => false;

        public override string ToString()
        {
            return Convert.ToString(Value, CultureInfo.InvariantCulture);
        }
    }

    public class JsObject : JsInstance
    {
        private readonly Dictionary<string, JsInstance> m_properties = new Dictionary<string, JsInstance>();
        private readonly List<string> m_order = new List<string>();

        public JsObject() { }

        public JsObject(object value)
        {
            Value = value;
        }

        public virtual JsInstance this[string key]
        {
            get
            {
                JsInstance value;
                return m_properties.TryGetValue(key, out value) ? value : JsUndefined.Instance;
            }
            set
            {
                if (!m_properties.ContainsKey(key))
                    m_order.Add(key);
                m_properties[key] = value;
            }
        }

        public virtual IEnumerable<string> GetKeys()
        {
            return m_order.ToList();
        }

        public bool HasOwnProperty(string key)
        {
            return m_properties.ContainsKey(key);
        }
    }

    public class JsArray : JsObject
    {
        private readonly SortedDictionary<int, JsInstance> m_items = new SortedDictionary<int, JsInstance>();

        public int Length => m_items.Count == 0 ? 0 : m_items.Keys.Max() + 1;

        public void put(int index, JsInstance value)
        {
            m_items[index] = value;
        }

        public override JsInstance this[string key]
        {
            get
            {
                int index;
                JsInstance value;
                if (int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out index))
                    return m_items.TryGetValue(index, out value) ? value : JsUndefined.Instance;
                return base[key];
            }
            set
            {
                int index;
                if (int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out index))
                    m_items[index] = value;
                else
                    base[key] = value;
            }
        }

        /// <summary>
        /// The indexes that hold an element, in order.
        /// </summary>
        public override IEnumerable<string> GetKeys()
        {
            return m_items.Keys.Select(i => i.ToString(CultureInfo.InvariantCulture)).ToList();
        }
    }

    public class JsString : JsObject
    {
        public JsString(string value) : base(value) { }
    }

    public class JsNumber : JsObject
    {
        public JsNumber(double value) : base(value) { }
    }

    public class JsBoolean : JsObject
    {
        public JsBoolean(bool value) : base(value) { }
    }

    public class JsDate : JsObject
    {
        public JsDate(DateTime value) : base(value) { }
    }

    public class JsError : JsObject
    {
        public JsError(string message) : base(message) { }
    }

    public class JsNull : JsObject
    {
        public static readonly JsNull Instance = new JsNull();
    }

    public class JsUndefined : JsObject
    {
        public static readonly JsUndefined Instance = new JsUndefined();
    }

    /// <summary>
    /// The script's global object: one constructor per value kind.
    /// </summary>
    public class JsGlobal
    {
        public ObjectConstructor ObjectClass { get; } = new ObjectConstructor();
        public ArrayConstructor ArrayClass { get; } = new ArrayConstructor();
        public StringConstructor StringClass { get; } = new StringConstructor();
        public NumberConstructor NumberClass { get; } = new NumberConstructor();
        public BooleanConstructor BooleanClass { get; } = new BooleanConstructor();
        public DateConstructor DateClass { get; } = new DateConstructor();
    }

    public class ObjectConstructor { public JsObject New() { return new JsObject(); } }

    public class ArrayConstructor { public JsArray New() { return new JsArray(); } }

    public class StringConstructor { public JsString New(string value) { return new JsString(value); } }

    public class NumberConstructor { public JsNumber New(double value) { return new JsNumber(value); } }

    public class BooleanConstructor { public JsBoolean New(bool value) { return new JsBoolean(value); } }

    public class DateConstructor { public JsDate New(DateTime value) { return new JsDate(value); } }
}
