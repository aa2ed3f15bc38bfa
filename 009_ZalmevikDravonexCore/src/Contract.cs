using System;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Argument checks for public entry points.
    /// </summary>
    public static class Contract
    {
        public static void IsNotNull(object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }

        public static void IsNotNullOrWhitespace(string value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException("Value must not be empty or whitespace", name);
        }

        public static void IsTrue(bool condition, string name, string message = null)
        {
            if (!condition)
                throw new ArgumentException(message ?? "Condition not met", name);
        }

        public static void IsGreaterThan<T>(T value, T bound, string name) where T : IComparable<T>
        {
            if (value.CompareTo(bound) <= 0)
                throw new ArgumentOutOfRangeException(name, value, string.Format("Value must be greater than {0}", bound));
        }
    }

    /// <summary>
    /// Argument checks for internal code paths; same checks as <see cref="Contract"/>.
    /// </summary>
    public static class InternalContract
    {
        public static void IsNotNull(object value, string name)
        {
            Contract.IsNotNull(value, name);
        }

        public static void IsNotNullOrWhitespace(string value, string name)
        {
            Contract.IsNotNullOrWhitespace(value, name);
        }
    }
}
