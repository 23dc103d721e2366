// Stand-in for the outside zip helper "NanoZip" (not available as a package), on System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace NanoZip
{
    public static class Zip
    {
        /// <summary>Packs a file, or every file of a folder, into a new archive at zipPath.</summary>
        public static void Compress(string source, string zipPath)
        {
            if (File.Exists(zipPath))
                File.Delete(zipPath);
            if (Directory.Exists(source))
            {
                ZipFile.CreateFromDirectory(source, zipPath);
                return;
            }
            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                archive.CreateEntryFromFile(source, Path.GetFileName(source));
        }

        /// <summary>
        /// Unpacks an archive of one file to the file path target (the way Compress packed a file);
        /// an archive of several files, or a target that is a folder, is unpacked into that folder.
        /// </summary>
        public static void Decompress(string zipPath, string target)
        {
            using (var archive = ZipFile.OpenRead(zipPath))
            {
                if (archive.Entries.Count == 1 && !Directory.Exists(target))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(target)));
                    archive.Entries[0].ExtractToFile(target, true);
                    return;
                }
                Directory.CreateDirectory(target);
                archive.ExtractToDirectory(target, true);
            }
        }

        /// <summary>Unpacks an archive held in memory into a folder.</summary>
        public static void MultiDecompress(byte[] archiveBytes, string folder)
        {
            using (var archive = new ZipArchive(new MemoryStream(archiveBytes), ZipArchiveMode.Read))
            {
                Directory.CreateDirectory(folder);
                archive.ExtractToDirectory(folder, true);
            }
        }
    }
}
