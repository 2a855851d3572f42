/*
 * Wraps a System.IO.Compression.ZipArchive over a caller-supplied stream. It adds single files and
 * whole folder trees, lists entries, extracts and deletes them, and reports progress through two
 * events. Adding a folder walks it depth-first: every file goes through AddFile and every folder
 * through CreateDirectoryEntry, which sets DirectoriesAdded. Extraction maps entry names under a
 * folder prefix onto disk paths and rejects any that resolve outside the target folder. The
 * wrapper owns the stream. Dispose first disposes the inner archive, which writes the central
 * directory, then patches the directory entries' attributes in place before closing the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace PriraTor.IO.Compression {
	public class ZipArchive : IDisposable {
		/// <summary>
		/// This is the smallest number of bytes between two progress callbacks (1 MiB); larger
		/// inputs use a thousandth of their length instead.
		/// </summary>
		private const int PROGRESS_LIMIT = 1048576;

		public string ArchivePath { get; private set; }
		/// <summary>
		/// Archive is null when no stream was given, and every member that needs it then throws
		/// InvalidOperationException.
		/// </summary>
		public System.IO.Compression.ZipArchive Archive { get; private set; }
		public int BufferSize { get; set; }
		public CompressionLevel CompressionLevel { get; set; }
		/// <summary>
		/// Set by CreateDirectoryEntry; Dispose patches directory attributes only when this is
		/// true.
		/// </summary>
		public bool DirectoriesAdded { get; private set; }

		/// <summary>
		/// The wrapper keeps this stream past the inner archive's lifetime so Dispose can read back
		/// and patch the written central directory before closing it.
		/// </summary>
		private readonly Stream _zipFileStream;

		public ZipArchive(Stream stream = null, ZipArchiveMode mode = ZipArchiveMode.Read) {
			try {
				var file_stream = stream as FileStream;
				// This is set only for file streams, and lets AddFile refuse to add the archive's
				// own file into itself.
				ArchivePath = file_stream?.Name;
			} catch {
			}
			_zipFileStream = stream;
			if (_zipFileStream != null) {
				// leaveOpen is true so disposing the inner archive does not close the stream; the
				// cast relies on both enums listing Read, Create and Update in the same order.
				Archive = new System.IO.Compression.ZipArchive(_zipFileStream, (System.IO.Compression.ZipArchiveMode)mode, true);
			} else {
				Archive = null;
			}
			// A 4096-byte copy buffer and Optimal compression are the defaults; both can be
			// changed before adding or extracting.
			BufferSize = 4096;
			CompressionLevel = CompressionLevel.Optimal;
			DirectoriesAdded = false;
		}

		private static FileMode ZipArchiveModeToFileMode(ZipArchiveMode mode) {
			switch (mode) {
			case ZipArchiveMode.Read:
				return FileMode.Open;
			case ZipArchiveMode.Create:
				return FileMode.Create;
			case ZipArchiveMode.Update:
				return FileMode.OpenOrCreate;
			default:
				return FileMode.Open;
			}
		}

		public ZipArchiveEntry AddFile(string path, string name_in_archive = null) {
			if (Archive == null) {
				throw new InvalidOperationException("Archive is not set");
			}
			// Adding the archive's own file returns null and writes nothing.
			if (ArchivePath != null && PathUtil.AreEqual(ArchivePath, path)) {
				return null;
			}
			FileInfo file_info = null;
			// Without an explicit name, the entry is named after the file's on-disk casing, so
			// "c:\DATA\readme.TXT" may become "ReadMe.txt".
			if (string.IsNullOrEmpty(name_in_archive)) {
				string correct_case_path;
				if (PathUtil.TryGetCorrectCase(path, out correct_case_path)) {
					path = correct_case_path;
				}
				file_info = new FileInfo(path);
				name_in_archive = file_info.Name;
			}
			// With an explicit name, the path is used as given, only to read the file's timestamp.
			if (file_info == null) {
				file_info = new FileInfo(path);
			}
			ZipArchiveEntry entry = null;
			using (var file_stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None)) {
				// The entry is made only once the file is open, so a file that can't be read leaves
				// no empty entry behind.
				entry = Archive.CreateEntry(name_in_archive, CompressionLevel);
				entry.LastWriteTime = new DateTimeOffset(file_info.LastWriteTime);
				using (var zip_stream = entry.Open()) {
					var buffer = new byte[BufferSize];
					int bytes_read = 0;
					// For example, a 10 MB file reports about every 1 MiB, giving roughly ten
					// callbacks, while a 4 GB file reports about every 4 MB.
					var progress_limit = Math.Max(PROGRESS_LIMIT, file_stream.Length / 1000);
					var progress_next = progress_limit;
					do {
						bytes_read = file_stream.Read(buffer, 0, buffer.Length);
						zip_stream.Write(buffer, 0, bytes_read);
						// Progress is measured against the source file's position, so the
						// percentage reflects uncompressed bytes read.
						if (AddFileProgress != null && file_stream.Position >= progress_next) {
							var progress = ((double)file_stream.Position / file_stream.Length) * 100.0;
							AddFileProgress(progress, name_in_archive, path);
							progress_next += progress_limit;
						}
					} while (bytes_read > 0);
				}
			}
			// A closing 100 is always sent once the copy completes, even if no intermediate
			// callback fired.
			if (AddFileProgress != null) {
				AddFileProgress(100, name_in_archive, path);
			}
			return entry;
		}

		public ZipArchiveEntry AddFolder(string path, string name_in_archive = null) {
			if (string.IsNullOrEmpty(name_in_archive)) {
				// Without a name, the folder's correctly cased leaf name becomes the archive root,
				// so "C:\Work\Src" is stored under "Src/".
				path = PathUtil.CorrectCase(path, true);
				name_in_archive = new DirectoryInfo(path).Name;
			}
			return AddFolderContents(path, name_in_archive);
		}

		public ZipArchiveEntry AddFolderContents(string path, string name_in_archive = null) {
			// A trailing separator makes base_length below cover it, so relative names never start
			// with one.
			if (!path.EndsWith("" + Path.DirectorySeparatorChar) && !path.EndsWith("" + Path.AltDirectorySeparatorChar)) {
				path += "" + Path.DirectorySeparatorChar;
			}
			name_in_archive = PrepareFolderName(name_in_archive);
			var sub_folders = new Stack<DirectoryInfo>();
			sub_folders.Push(new DirectoryInfo(path));
			// base_length is taken from the full path, as FullName is, and includes the trailing
			// separator, so the root folder maps to name_in_archive itself and, when that is empty,
			// gets no directory entry.
			var base_length = sub_folders.Peek().FullName.Length;
			var first_done = false;
			ZipArchiveEntry result = null;
			while (sub_folders.Count > 0) {
				var directory_info = sub_folders.Pop();
				// For example, with path "C:\data\" and name "backup/", the subfolder C:\data\img
				// maps to "backup/img", which becomes "backup/img/" below.
				var folder_name = name_in_archive + directory_info.FullName.Substring(base_length).Replace('\\', '/');
				if (folder_name.Length > 0) {
					if (!folder_name.EndsWith("/")) {
						folder_name += "/";
					}
					var folder_entry = CreateDirectoryEntry(folder_name, directory_info.LastWriteTime);
					// The returned entry is the one for the root folder, or null when
					// name_in_archive is empty and the root gets no entry.
					if (!first_done) {
						result = folder_entry;
					}
				}
				// first_done is set after the root whether or not it produced an entry, so later
				// subfolder entries are never returned.
				first_done = true;
				foreach (var file_info in directory_info.EnumerateFiles()) {
					AddFile(file_info.FullName, folder_name + file_info.Name);
				}
				// Pushing subfolders in reverse makes them pop in GetDirectories order, which
				// gives a pre-order walk.
				directory_info.GetDirectories().Reverse().ToList().ForEach(delegate (DirectoryInfo folder) {
					sub_folders.Push(folder);
				});
			}
			return result;
		}

		public ZipArchiveEntry CreateDirectoryEntry(string path) {
			// The entry is stamped with the current local time.
			return CreateDirectoryEntry(path, DateTime.Now);
		}

		public ZipArchiveEntry CreateDirectoryEntry(string path, DateTime last_write_time) {
			if (Archive == null) {
				throw new InvalidOperationException("Archive is not set");
			}
			// The name is normalised to forward slashes with a trailing slash, which marks the
			// entry as a directory for FileEntries and FolderEntries.
			path = PrepareFolderName(path);
			var entry = Archive.CreateEntry(path, CompressionLevel);
			entry.LastWriteTime = new DateTimeOffset(last_write_time);
			// This flag makes Dispose give the new directory records the directory attribute.
			DirectoriesAdded = true;
			return entry;
		}

		public IEnumerable<ZipArchiveEntry> Entries {
			get {
				if (Archive == null) {
					throw new InvalidOperationException("Archive is not set");
				}
				return Archive.Entries;
			}
		}

		public IEnumerable<ZipArchiveEntry> FileEntries {
			get {
				if (Archive == null) {
					throw new InvalidOperationException("Archive is not set");
				}
				// An entry counts as a file unless its name ends in either slash, so FileEntries
				// and FolderEntries split Entries with no overlap.
				return Archive.Entries.Where(entry => {
					return !entry.FullName.EndsWith("/") && !entry.FullName.EndsWith("\\");
				});
			}
		}

		public IEnumerable<string> FileNames {
			get {
				return FileEntries.Select(entry => {
					return entry.FullName;
				});
			}
		}

		public IEnumerable<ZipArchiveEntry> FolderEntries {
			get {
				if (Archive == null) {
					throw new InvalidOperationException("Archive is not set");
				}
				return Archive.Entries.Where(entry => {
					return entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\");
				});
			}
		}

		public IEnumerable<string> FolderNames {
			get {
				return FolderEntries.Select(entry => {
					return entry.FullName;
				});
			}
		}

		public void ExtractFile(string name, string path) {
			if (Archive == null) {
				throw new InvalidOperationException("Archive is not set");
			}
			name = name.Replace('\\', '/');
			// The match ignores case under the current culture; First throws
			// InvalidOperationException when no entry matches.
			var file_entry = Archive.Entries.First(entry => {
				return entry.FullName.Equals(name, StringComparison.CurrentCultureIgnoreCase);
			});
			ExtractFileEntry(file_entry, path);
		}

		public void ExtractFileEntry(ZipArchiveEntry entry, string path) {
			var file_info = new FileInfo(path);
			// Missing parent folders are created, and an existing file at path is overwritten.
			if (!Directory.Exists(file_info.DirectoryName)) {
				Directory.CreateDirectory(file_info.DirectoryName);
			}
			using (Stream file_stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None)) {
				using (var zip_stream = entry.Open()) {
					var buffer = new byte[BufferSize];
					int bytes_read = 0;
					long total_read = 0L;
					// Progress here counts decompressed bytes against entry.Length, using the same
					// stepping as AddFile.
					var progress_limit = Math.Max(PROGRESS_LIMIT, entry.Length / 1000);
					var progress_next = progress_limit;
					do {
						bytes_read = zip_stream.Read(buffer, 0, buffer.Length);
						file_stream.Write(buffer, 0, bytes_read);
						if (ExtractFileProgress != null) {
							// total_read is only advanced while a handler is subscribed, since
							// nothing else reads it.
							if ((total_read += bytes_read) >= progress_next) {
								var progress = ((double)total_read / entry.Length) * 100.0;
								ExtractFileProgress(progress, entry.Name, path);
								progress_next += progress_limit;
							}
						}
					} while (bytes_read > 0);
					if (ExtractFileProgress != null) {
						ExtractFileProgress(100, entry.Name, path);
					}
				}
			}
			// Timestamps are set after the stream is closed, as writing would otherwise update the
			// last-write time; both creation and write time take the entry's time.
			file_info.Refresh();
			file_info.CreationTimeUtc = entry.LastWriteTime.UtcDateTime;
			file_info.LastWriteTimeUtc = entry.LastWriteTime.UtcDateTime;
		}

		public void Extract(string path) {
			// A null folder name becomes an empty prefix, which matches every entry, so the whole
			// archive is extracted.
			ExtractFolder(null, path);
		}

		public void ExtractFolder(string name, string path) {
			if (Archive == null) {
				throw new InvalidOperationException("Archive is not set");
			}
			// The prefix gets a trailing slash, so "docs" matches "docs/a.txt" but not
			// "docsold/a.txt".
			name = PrepareFolderName(name);
			if (!Directory.Exists(path)) {
				Directory.CreateDirectory(path);
			}
			foreach (var entry in Archive.Entries.Where(entry => {
				return entry.FullName.StartsWith(name, StringComparison.CurrentCultureIgnoreCase);
			})) {
				// Entry names keep their folder part, converted to the platform's separator so a
				// trailing one marks a directory below.
				var relative_path = entry.FullName.Substring(name.Length).Replace('/', Path.DirectorySeparatorChar);
				// The folder's own entry leaves an empty relative path and is skipped.
				if (!string.IsNullOrEmpty(relative_path)) {
					var target_path = relative_path.Length > 0 ? PathUtil.Combine(path, relative_path) : path;
					// A name with ".." segments or a rooted path that lands outside path throws;
					// entries handled before it stay on disk.
					if (!IsWithinFolder(path, target_path)) {
						throw new InvalidDataException("Entry '" + entry.FullName + "' would be extracted outside of the target folder");
					}
					// Combine trims the trailing separator, so it is looked for on relative_path.
					if (relative_path.EndsWith("" + Path.DirectorySeparatorChar)) {
						// Directory...
						var directory_info = new DirectoryInfo(target_path);
						// Existing directories are left alone, including their timestamps.
						if (!directory_info.Exists) {
							directory_info.Create();
							directory_info.Refresh();
							directory_info.CreationTimeUtc = entry.LastWriteTime.UtcDateTime;
							directory_info.LastWriteTimeUtc = entry.LastWriteTime.UtcDateTime;
						}
					} else {
						// File...
						ExtractFileEntry(entry, target_path);
					}
				}
			}
		}

		public void DeleteFile(string name) {
			if (Archive == null) {
				throw new InvalidOperationException("Archive is not set");
			}
			name = name.Replace('\\', '/');
			// Matching follows ExtractFile: case-insensitive, and it throws when no entry has that
			// name.
			Archive.Entries.First(entry => {
				return entry.FullName.Equals(name, StringComparison.CurrentCultureIgnoreCase);
			}).Delete();
		}

		public void DeleteFolder(string name) {
			if (Archive == null) {
				throw new InvalidOperationException("Archive is not set");
			}
			name = PrepareFolderName(name);
			// The matches are copied into a list first, since deleting entries while enumerating
			// Archive.Entries would change the collection being enumerated; an empty name deletes
			// every entry.
			Archive.Entries.Where(entry => {
				return entry.FullName.StartsWith(name, StringComparison.CurrentCultureIgnoreCase);
			}).ToList().ForEach(delegate(ZipArchiveEntry entry) {
				entry.Delete();
			});
		}

		private static bool IsWithinFolder(string folder, string target_path) {
			var full_folder = Path.GetFullPath(folder);
			// The trailing separator stops "C:\out" from accepting "C:\output\x".
			if (!full_folder.EndsWith("" + Path.DirectorySeparatorChar) && !full_folder.EndsWith("" + Path.AltDirectorySeparatorChar)) {
				full_folder += Path.DirectorySeparatorChar;
			}
			var full_target = Path.GetFullPath(target_path);
			// Both paths are made absolute first, so ".." segments are resolved before the prefix
			// test, which ignores case.
			return full_target.StartsWith(full_folder, StringComparison.OrdinalIgnoreCase);
		}

		private static string PrepareFolderName(string name) {
			// Null or empty gives an empty prefix, which callers treat as the archive root.
			if (string.IsNullOrEmpty(name)) {
				return string.Empty;
			}
			name = name.Replace('\\', '/');
			if (!name.EndsWith("/")) {
				name += "/";
			}
			return name;
		}

		private bool _disposed;

		protected virtual void Dispose(bool disposing) {
			if (!_disposed) {
				if (disposing) {
					// The inner archive is disposed first because that writes the central
					// directory, which the patch below reads.
					Archive?.Dispose();
					if (_zipFileStream != null) {
						// The patch runs only when directory entries were added through this
						// wrapper.
						if (DirectoriesAdded) {
							ApplyDirectoryAttributes(_zipFileStream);
						}
						_zipFileStream.Dispose();
					}
				}
				_disposed = true;
			}
		}

		public void Dispose() {
			Dispose(true);
		}

		private static void ApplyDirectoryAttributes(Stream zip_stream) {
			if (!zip_stream.CanSeek) {
				// Only fix when we know we are writing to a seekable stream
				return;
			}
			// The reader is used both to walk the records and to find their offsets; writes go
			// straight to the stream.
			using (var reader = new BinaryReader(zip_stream)) {
				// Read the CentralDirectoryRecord at the end of the file
				zip_stream.Seek(-22, SeekOrigin.End);
				var summary_record = new CentralDirectoryRecord(reader);

				// Jump to the start of the directory entries
				zip_stream.Seek(summary_record.DirectoryOffset, SeekOrigin.Begin);

				// Read all of the CentralDirectoryFileRecords
				var directory_file_records = new List<CentralDirectoryFileRecord>();
				// Records are read back to back; each constructor consumes its variable-length
				// fields, leaving the stream at the next record.
				for (var i = 0; i < summary_record.TotalRecordCount; i++) {
					var file_record = new CentralDirectoryFileRecord(reader);
					var last_char = file_record.FileNameBytes.LastOrDefault();
					if (last_char == '/' || last_char == '\\') {
						// Only records whose names end in a slash and whose external attributes
						// are zero are patched, so attributes already set are kept.
						if (file_record.ExternalAttributes == 0) {
							directory_file_records.Add(file_record);
						}
					}
				}

				// Set the directory attribute in each directory record
				foreach (var file_record in directory_file_records) {
					// External attributes sit 38 bytes into a central directory file record; their
					// low byte takes the MS-DOS directory flag, 0x10, which FileAttributes.Directory shares.
					zip_stream.Seek(file_record.RecordOffset + 38, SeekOrigin.Begin);
					zip_stream.WriteByte((byte)FileAttributes.Directory);
				}
			}
		}

		/// <summary>
		/// This holds the end-of-central-directory record; its fields are declared in on-disk
		/// order.
		/// </summary>
		private struct CentralDirectoryRecord {

			public uint Signature;
			public ushort DiskNumber;
			public ushort DirectoryStartDiskNumber;
			public ushort CurrentDiskRecordCount;
			public ushort TotalRecordCount;
			public uint DirectorySize;
			public uint DirectoryOffset;
			public ushort CommentLength;
			public byte[] Comment;

			public CentralDirectoryRecord(BinaryReader reader) {
				// The Zip comment length can be arbitrary. Some implementations may include a comment that would erroneously
				// match the central directory signature. Search backwards to correct this.
				var signature_found = false;
				// Signature matches are verified against the comment length before being accepted,
				// since comment bytes may contain the same four bytes.
				do {
					Signature = reader.ReadUInt32();
					if (Signature != 0x06054B50) {
						if (reader.BaseStream.Position > 4) {
							// A mismatch moves back five bytes, which nets one byte before the
							// position just tried.
							reader.BaseStream.Seek(-5, SeekOrigin.Current);
						} else {
							throw new InvalidDataException("Parsing failed - Central Directory Record signature missing");
						}
						continue;
					}
					// Skipping 16 bytes lands on the comment-length field, 20 bytes after the
					// signature.
					reader.BaseStream.Seek(16, SeekOrigin.Current);
					CommentLength = reader.ReadUInt16();
					// For example, with a 10-byte comment the scan accepts the signature 32 bytes
					// from the end, where 10 bytes remain after the length field.
					if (CommentLength == (reader.BaseStream.Length - reader.BaseStream.Position)) {
						signature_found = true;
						// Moving back 18 bytes returns to just after the signature, so the fields
						// below are read in order.
						reader.BaseStream.Seek(-18, SeekOrigin.Current);
						continue;
					}
					if (reader.BaseStream.Position > 22) {
						// Moving back 23 bytes undoes the 22 bytes just read plus one, and the
						// scan continues one byte earlier.
						reader.BaseStream.Seek(-23, SeekOrigin.Current);
					} else {
						throw new InvalidDataException("Parsing failed - Central Directory Record comment appears corrupted");
					}
				} while (!signature_found);
				DiskNumber = reader.ReadUInt16();
				DirectoryStartDiskNumber = reader.ReadUInt16();
				CurrentDiskRecordCount = reader.ReadUInt16();
				TotalRecordCount = reader.ReadUInt16();
				DirectorySize = reader.ReadUInt32();
				DirectoryOffset = reader.ReadUInt32();
				CommentLength = reader.ReadUInt16();
				Comment = reader.ReadBytes(CommentLength);
			}

		}

		/// <summary>
		/// This holds one central-directory file header: a fixed part, then the name, extra field
		/// and comment, whose lengths come from the fixed part.
		/// </summary>
		private struct CentralDirectoryFileRecord {

			public uint Signature;
			public ushort VersionMadeBy;
			public ushort MinVersionNeeded;
			public ushort GeneralFlags;
			public ushort CompressionMethod;
			public ushort ModifiedTime;
			public ushort ModifiedDate;
			public uint Crc32;
			public uint SizeCompressed;
			public uint SizeUncompressed;
			public ushort FileNameLength;
			public ushort ExtraFieldLength;
			public ushort CommentLength;
			public ushort FileStartDiskNumber;
			public ushort InternalAttributes;
			public uint ExternalAttributes;
			public uint LocalHeaderOffset;
			public byte[] FileNameBytes;
			public byte[] ExtraField;
			public byte[] Comment;

			public long RecordOffset;
			public string FileName;

			public CentralDirectoryFileRecord(BinaryReader reader) {
				// The start offset is saved so the attribute patch can seek back to this record.
				RecordOffset = reader.BaseStream.Position;
				Signature = reader.ReadUInt32();
				if (Signature != 0x02014B50) {
					throw new InvalidDataException("Parsing failed - Central Directory Record has an invalid signature");
				}
				VersionMadeBy = reader.ReadUInt16();
				MinVersionNeeded = reader.ReadUInt16();
				GeneralFlags = reader.ReadUInt16();
				CompressionMethod = reader.ReadUInt16();
				ModifiedTime = reader.ReadUInt16();
				ModifiedDate = reader.ReadUInt16();
				Crc32 = reader.ReadUInt32();
				SizeCompressed = reader.ReadUInt32();
				SizeUncompressed = reader.ReadUInt32();
				FileNameLength = reader.ReadUInt16();
				ExtraFieldLength = reader.ReadUInt16();
				CommentLength = reader.ReadUInt16();
				FileStartDiskNumber = reader.ReadUInt16();
				InternalAttributes = reader.ReadUInt16();
				ExternalAttributes = reader.ReadUInt32();
				LocalHeaderOffset = reader.ReadUInt32();
				// The three variable blocks follow the fixed header in this order and must all be
				// read to reach the next record.
				FileNameBytes = reader.ReadBytes(FileNameLength);
				FileName = Encoding.Default.GetString(FileNameBytes);
				ExtraField = reader.ReadBytes(ExtraFieldLength);
				Comment = reader.ReadBytes(CommentLength);
			}

		}

		/// <summary>
		/// progress is a percentage from 0 to 100, name is the entry name and path is the file on
		/// disk; handlers run synchronously inside the copy loop.
		/// </summary>
		public delegate void ZipProgressHandler(double progress, string name, string path);
		public event ZipProgressHandler AddFileProgress;
		public event ZipProgressHandler ExtractFileProgress;

	}
}
