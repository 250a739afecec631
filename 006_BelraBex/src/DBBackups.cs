using System;

namespace BelraBex
{
    /// <summary>
    /// Backs the venue's database up and uploads the backup.
    /// </summary>
    public class DBBackups
    {
        public static bool DataBaseBackup(int pVenueID, bool pIsSymDSSlave, out string pBackupDir, out string pBackupFilename, DateTime pBackupTime, bool pUpload = false)
        {
            throw new NotImplementedException();
        }

        public static void UploadBackupFile(string pSource, string pFilename)
        {
            throw new NotImplementedException();
        }
    }
}
