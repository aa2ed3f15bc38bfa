/*
 * Pointer arithmetic for reading marshaled structs from unmanaged memory, with offsets added as
 * 64-bit values.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalmevik.Kmip
{
  public static class IntPtrExtensions
  {
    public static IntPtr Increment(this IntPtr ptr, int cbSize)
    {
      return new IntPtr(ptr.ToInt64() + cbSize);
    }

    public static IntPtr Increment<T>(this IntPtr ptr)
    {
      return ptr.Increment(Marshal.SizeOf(typeof (T)));
    }

    public static T ElementAt<T>(this IntPtr ptr, int index)
    {
      // For example, index 3 of a 12-byte struct reads at byte 36.
      var offset = Marshal.SizeOf(typeof(T)) * index;
      return (T) Marshal.PtrToStructure(ptr.Increment(offset), typeof(T));
    }

    public static T ElementAtPtr<T>(this IntPtr ptr, int index)
    {
      // The stride is the size of a pointer, so on 64-bit index 2 reads at byte 16.
      var offset = Marshal.SizeOf(ptr) * index;
      return (T)Marshal.PtrToStructure(ptr.Increment(offset), typeof(T));
    }
  }
}
