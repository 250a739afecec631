using System.IO;
using System.Collections.Generic;
using System;

namespace BelraBex
{
    /// <summary>
    /// Backs the venue's database up and uploads the backup.
    /// </summary>
    public static class DBBackups
    {
        public static bool DataBaseBackup(int pVenueID, bool pIsSymDSSlave, out string pBackupDir, out string pBackupFilename, DateTime pBackupTime, bool pUpload = false)
        {
            throw new NotImplementedException();
        }

        public static void UploadBackupFile(string pSource, string pFilename)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The backup files of the venue on this machine.
        /// </summary>
        public static List<FileInfo> GetBackups(this int pVenueID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Restores the database from the backup pFile; the message tells how it went.
        /// </summary>
        public static string DataBaseRestore(this string pFile, out bool pSuccess, bool pFromInternet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The backups of the venue kept online.
        /// </summary>
        public static string GetWebBackups(this int pVenueID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Downloads the online backup pFilename.
        /// </summary>
        public static bool DownloadBackupFile(this string pFilename)
        {
            throw new NotImplementedException();
        }
    }
}
