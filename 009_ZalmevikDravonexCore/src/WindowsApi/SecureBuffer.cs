/*
 * Holds a byte array tagged with a BufferType. Length is copied from the array in the constructor
 * and is not updated when Buffer is reassigned.
 */
using System;
namespace Zalmevik.Dravonex.Core.WindowsApi
{
    public class SecureBuffer
    {
        public SecureBuffer(byte[] buffer, BufferType type)
        {
            Buffer = buffer;
            Type = type;
            Length = Buffer.Length;
        }
        
        public BufferType Type { get; set; }
        public byte[] Buffer { get; set; }
        public int Length { get; internal set; }
    }   
}
