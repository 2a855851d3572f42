/*
 * Names text encodings, including byte order for UTF-16 and UTF-32.
 */
namespace PriraTor.IO {
	public enum TextEncodings {
		Unknown,
		Ascii,
		Utf7,
		Utf8,
		Utf16LE,
		Utf16BE,
		Utf32LE,
		Utf32BE
	}
}
