/*
 * Selects how ZipArchive opens its stream: read, create or update.
 */
namespace PriraTor.IO.Compression {
	public enum ZipArchiveMode {
		Read,
		Create,
		Update
	}
}
