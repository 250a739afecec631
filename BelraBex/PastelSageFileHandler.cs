using System;
using System.IO;
using System.IO.Compression;

namespace BelraBex
{
    /// <summary>
    /// The folder that the Pastel and Sage exports write their files to, and the zip of them.
    /// </summary>
    public class PastelSageFileHandler
    {
        /// <summary>
        /// The folder of the export files: the active venue's folder under the machine's temporary
        /// folder, ending with the path separator, as the exports add the file names to it.
        /// </summary>
        public string GetExportPath()
        {
            string lPath = Path.Combine(Path.GetTempPath(), "LordaliaExports", SdlCache.ActiveVenue.VenueID.ToString());
            return lPath + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Deletes the export files of an earlier export.
        /// </summary>
        public void DeleteExportFiles()
        {
            string lPath = GetExportPath();
            if (!Directory.Exists(lPath))
            {
                return;
            }
            foreach (string lFile in Directory.GetFiles(lPath))
            {
                File.Delete(lFile);
            }
        }

        /// <summary>
        /// The export files zipped, as the bytes of a zip file of the given name.
        /// </summary>
        public byte[] GetExportAsZipFileBytes(string pZipFileName)
        {
            string lPath = GetExportPath();
            using (MemoryStream lStream = new MemoryStream())
            {
                using (ZipArchive lZip = new ZipArchive(lStream, ZipArchiveMode.Create, true))
                {
                    if (Directory.Exists(lPath))
                    {
                        foreach (string lFile in Directory.GetFiles(lPath))
                        {
                            // A zip of the same name left in the folder is not zipped into itself.
                            if (!string.Equals(Path.GetFileName(lFile), pZipFileName, StringComparison.OrdinalIgnoreCase))
                            {
                                lZip.CreateEntryFromFile(lFile, Path.GetFileName(lFile));
                            }
                        }
                    }
                }
                return lStream.ToArray();
            }
        }
    }
}
