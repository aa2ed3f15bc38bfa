/*
 * Rebuilds typed text from raw input bytes: backspace (8) or delete (127) erases the previous kept
 * byte, then the remainder decodes as UTF-8.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zalmevik.DirectAudit.Common.Logic
{
    public class StdinToText
    {
        public static string GetText(byte[] stdin)
        {
            List<byte> filteredBuffer = new List<byte>();
            for (int i = 0; i < stdin.Length; i++)
            {
                byte NextByte = stdin[i];
                // Erasing at the start does nothing; "ab", backspace, "c" yields "ac".
                if (8 == NextByte || 127 == NextByte)
                {
                    if (filteredBuffer.Count > 0)
                        filteredBuffer.RemoveAt(filteredBuffer.Count - 1);
                }
                else
                {
                    filteredBuffer.Add(NextByte);
                }
            }

            return Encoding.UTF8.GetString(filteredBuffer.ToArray());
        }
    }

}
