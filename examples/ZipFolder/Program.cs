using Microsoft.Extensions.Logging.Abstractions;
using PriraTor.IO;
using PriraTor.IO.Compression;
using System;
using System.IO;

// Zips a folder to a zip path that is made unique first, then lists the archive's entries.
// Usage: dotnet run --project examples/ZipFolder -- <folder> <zip path>
if (args.Length != 2)
{
    Console.Error.WriteLine("Usage: ZipFolder <folder> <zip path>");
    return 1;
}

var zip_path = new UniqueFilePathGenerator(NullLogger.Instance).GenerateVersionedFilePath(Path.GetFullPath(args[1]));
ZipUtil.CreateZipFromDirectory(args[0], zip_path);

using (var zip = new ZipArchive(new FileStream(zip_path, FileMode.Open, FileAccess.Read), ZipArchiveMode.Read))
{
    Console.WriteLine(zip_path);
    foreach (var folder_name in zip.FolderNames)
        Console.WriteLine(folder_name);
    foreach (var file_name in zip.FileNames)
        Console.WriteLine(file_name);
}
return 0;
