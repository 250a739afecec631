using System;

namespace BelraBex
{
    /// <summary>
    /// The folder that the Pastel and Sage exports write their files to, and the zip of them.
    /// </summary>
    public class PastelSageFileHandler
    {
        /// <summary>
        /// The folder of the export files.
        /// </summary>
        public string GetExportPath()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes the export files of an earlier export.
        /// </summary>
        public void DeleteExportFiles()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The export files zipped, as the bytes of a zip file of the given name.
        /// </summary>
        public byte[] GetExportAsZipFileBytes(string pZipFileName)
        {
            throw new NotImplementedException();
        }
    }
}
