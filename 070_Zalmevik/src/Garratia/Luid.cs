using System;
using System.Runtime.InteropServices;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// A Windows locally unique identifier (LUID), such as a logon session id
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Luid : IEquatable<Luid>, IComparable<Luid>
    {
        public uint LowPart;
        public int HighPart;

        public static readonly Luid Empty = new Luid();

        public Luid(long value)
        {
            LowPart = (uint)(value & 0xffffffff);
            HighPart = (int)(value >> 32);
        }

        public long ToInt64()
        {
            return ((long)HighPart << 32) | LowPart;
        }

        public bool Equals(Luid other)
        {
            return LowPart == other.LowPart && HighPart == other.HighPart;
        }

        public override bool Equals(object obj)
        {
            return obj is Luid && Equals((Luid)obj);
        }

        public override int GetHashCode()
        {
            return ToInt64().GetHashCode();
        }

        public int CompareTo(Luid other)
        {
            return ToInt64().CompareTo(other.ToInt64());
        }

        public static bool operator ==(Luid a, Luid b) { return a.Equals(b); }
        public static bool operator !=(Luid a, Luid b) { return !a.Equals(b); }

        public override string ToString()
        {
            return string.Format("0x{0:x}:0x{1:x8}", HighPart, LowPart);
        }
    }
}
