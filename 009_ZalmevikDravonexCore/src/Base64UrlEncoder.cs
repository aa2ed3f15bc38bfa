/*
 * Converts bytes to and from the URL-safe Base64 form: '+' and '/' become '-' and '_', trailing
 * '=' padding is dropped, and Decode reverses each step.
 */
namespace Zalmevik.Dravonex.Core
{
    using System;
    using System.Text;

    public static class Base64UrlEncoder
    {
        public static string Encode(byte[] input)
        {
            StringBuilder base64UrlOutput = new StringBuilder(Convert.ToBase64String(input).TrimEnd('='));
            base64UrlOutput.Replace('+', '-');
            base64UrlOutput.Replace('/', '_');
            return base64UrlOutput.ToString();
        }

        public static byte[] Decode(string base64ForUrlInput)
        {
            // Restores padding to a multiple of four: a 6-character input gets 2 '=' characters,
            // and an 8-character input gets none.
            int padding = base64ForUrlInput.Length % 4 == 0 ? 0 : 4 - base64ForUrlInput.Length % 4;
            var builder = new StringBuilder(base64ForUrlInput, base64ForUrlInput.Length + padding);
            builder.Append(string.Empty.PadRight(padding, '='));
            builder.Replace('-', '+');
            builder.Replace('_', '/');
            return Convert.FromBase64String(builder.ToString());
        }
    }
}
