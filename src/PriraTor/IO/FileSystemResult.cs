/*
 * Lists outcome codes for file-system operations; UnknownError is fixed at 99.
 */
namespace PriraTor.IO {
	public enum FileSystemResult {
		Success,
		FileNotFound,
		DirectoryNotFound,
		PathTooLong,
		Unauthorised,
		DiskFull,
		InUse,
		IllegalCharacters,
		UserMappedFile,
		UnknownError = 99
	}
}
