using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// Small helpers the models and pages share: property change plumbing for the page model
    /// interfaces, exception dispatch by type, and a few sequence and parsing shortcuts.
    /// </summary>
    static class ExtensionMethods
    {
        /// <summary>
        /// Names a model interface so that its properties can be set through a lambda and
        /// announced on the given handler.
        /// </summary>
        public static ModelPropertySetter<TModel> ForModel<TModel>(this PropertyChangedEventHandler handler)
        {
            return new ModelPropertySetter<TModel>(handler);
        }

        /// <summary>
        /// Runs action with the property's current value where the change is of that property.
        /// </summary>
        public static void HandlePropertyChanged<TModel, TValue>(this TModel model, string propertyName, Expression<Func<TModel, TValue>> property, Action<TValue> action)
        {
            if (propertyName == PropertyName(property))
            {
                action(property.Compile().Invoke(model));
            }
        }

        /// <summary>
        /// Hands the exception to handler where it is a TException; false where it is not.
        /// </summary>
        public static bool HandleException<TException>(this Exception exception, Func<TException, bool> handler) where TException : Exception
        {
            var typed = exception as TException;
            return typed != null && handler(typed);
        }

        /// <summary>
        /// The value of each element, converted.
        /// </summary>
        public static IEnumerable<T> Parse<T>(this IEnumerable<XElement> elements, Func<string, T> convert)
        {
            return elements.Select(e => convert(e.Value));
        }

        /// <summary>
        /// The enum value a name stands for (case ignored).
        /// </summary>
        public static T Parse<T>(this string value) where T : struct
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// Both sequences one after the other; a missing one counts as empty, two missing ones
        /// stay missing.
        /// </summary>
        public static IEnumerable<T> ConcatNullable<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            if (first == null)
            {
                return second;
            }
            return second == null ? first : first.Concat(second);
        }

        public static string SelectFirstNonEmptyString<T>(this IEnumerable<T> items, Func<T, string> selector)
        {
            return items.Select(selector).FirstOrDefault(s => !string.IsNullOrEmpty(s));
        }

        internal static string PropertyName(LambdaExpression property)
        {
            var body = property.Body is UnaryExpression ? ((UnaryExpression)property.Body).Operand : property.Body;
            return ((MemberExpression)body).Member.Name;
        }
    }

    /// <summary>
    /// Sets a backing field of a model interface's property and announces the change.
    /// </summary>
    class ModelPropertySetter<TModel>
    {
        readonly PropertyChangedEventHandler m_handler;

        public ModelPropertySetter(PropertyChangedEventHandler handler)
        {
            m_handler = handler;
        }

        public bool SetField<TValue>(Expression<Func<TModel, TValue>> property, TValue value, ref TValue field)
        {
            if (EqualityComparer<TValue>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            m_handler?.Invoke(null, new PropertyChangedEventArgs(ExtensionMethods.PropertyName(property)));
            return true;
        }
    }
}
