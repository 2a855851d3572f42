/*
 * Converts the TextEncodings values into .NET Encoding instances and into display names. Both
 * switches cover the same eight values and throw for any other value.
 */
using System;
using System.Text;

namespace PriraTor.IO.Extensions
{
    public static class TextEncodingsExtensions
    {
        public static Encoding ToEncoding(this TextEncodings text_encoding)
        {
            switch (text_encoding)
            {
                case TextEncodings.Unknown:
                    // Unknown falls back to Encoding.Default, which depends on the running
                    // runtime.
                    return System.Text.Encoding.Default;

                case TextEncodings.Ascii:
                    // ASCII (7 bit) SAP GUI uses iso-8859-1 which is 8-bit (extended ASCII support)
                    return System.Text.Encoding.ASCII;

                case TextEncodings.Utf7:
                    return System.Text.Encoding.UTF7;

                case TextEncodings.Utf8: return System.Text.Encoding.UTF8;

                case TextEncodings.Utf16LE: return System.Text.Encoding.Unicode;

                case TextEncodings.Utf16BE: return System.Text.Encoding.BigEndianUnicode;

                // Encoding.UTF32 is the little-endian form.
                case TextEncodings.Utf32LE: return System.Text.Encoding.UTF32;

                // This builds a new big-endian encoding on each call, and that encoding emits a
                // byte order mark.
                case TextEncodings.Utf32BE: return new UTF32Encoding(bigEndian: true, byteOrderMark: true);
            }
            // This is reached by values outside the enum's named members, for example an int cast
            // to TextEncodings.
            throw new ArgumentOutOfRangeException($"TextEncoding '{text_encoding}' ({(int)text_encoding}) has no converter defined");
        }

        /// <summary>
        /// These names are for display only and do not match the WebName values of the encodings.
        /// </summary>
        public static string ToName(this TextEncodings text_encoding)
        {
            switch (text_encoding)
            {
                case TextEncodings.Unknown:
                    return "Unknown";

                case TextEncodings.Ascii:
                    return "ASCII";

                case TextEncodings.Utf7:
                    return "UTF7";

                case TextEncodings.Utf8:
                    return "UTF8";

                case TextEncodings.Utf16LE:
                    return "UTF16 Little Endian";

                case TextEncodings.Utf16BE:
                    return "UTF16 Big Endian";

                case TextEncodings.Utf32LE:
                    return "UTF32 Little Endian";

                case TextEncodings.Utf32BE:
                    return "UTF32 Big Endian";
            }
            throw new ArgumentOutOfRangeException($"TextEncoding '{text_encoding}' ({(int)text_encoding}) has no name defined");
        }
    }
}
