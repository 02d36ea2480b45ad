using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using System.IO;
using System.Linq;

namespace BelsaRen.Utils
{
    public static class SevenZipUtils
    {
        public static void Unzip(string archivePath, string outputDir)
        {
            using (var archive = ArchiveFactory.Open(archivePath))
            {
                foreach (var entry in archive.Entries.Where(entry => !entry.IsDirectory))
                {
                    entry.WriteToDirectory(outputDir, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                }
            }
        }

        public static void Zip(string sourceDir, string archivePath, bool recursive)
        {
            using (var archive = ZipArchive.Create())
            {
                archive.AddAllFromDirectory(sourceDir, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
                archive.SaveTo(archivePath, CompressionType.Deflate);
            }
        }
    }
}
