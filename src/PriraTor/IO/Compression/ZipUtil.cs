/*
 * Offers one-call helpers that zip a folder's contents into a new file or extract a whole archive
 * into a folder, each through ZipArchive.
 */
using System.IO;
using System.IO.Compression;

namespace PriraTor.IO.Compression {
	public static class ZipUtil {
		public static void CreateZipFromDirectory(string directory_path, string zip_path, CompressionLevel compression_level = CompressionLevel.Optimal, int buffer_size = 4096) {
			// The check runs before the zip file is created, so a missing folder leaves no empty
			// archive behind.
			if (!Directory.Exists(directory_path)) {
				throw new DirectoryNotFoundException("Folder '" + directory_path + "' not found");
			}
			// Ensure consistent case
			directory_path = new DirectoryInfo(PathUtil.CorrectCase(directory_path)).FullName;
			// FileMode.Create truncates any existing zip; ReadWrite access lets Dispose read back
			// the central directory to patch folder attributes.
			using (var zip = new ZipArchive(new FileStream(zip_path, FileMode.Create, FileAccess.ReadWrite), ZipArchiveMode.Create)) {
				zip.BufferSize = buffer_size;
				zip.CompressionLevel = compression_level;
				// With no name given, the folder's contents sit at the archive root.
				zip.AddFolderContents(directory_path);
			}
		}

		public static void ExtractZipToDirectory(string zip_path, string directory_path) {
			using (var zip = new ZipArchive(new FileStream(zip_path, FileMode.Open, FileAccess.Read), ZipArchiveMode.Read)) {
				zip.Extract(directory_path);
			}
		}

	}
}
