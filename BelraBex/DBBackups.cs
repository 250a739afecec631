using System.IO;
using System.Collections.Generic;
using System;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Wrapper;

namespace BelraBex
{
    /// <summary>
    /// Backs the venue's database up and uploads the backup.
    /// </summary>
    public static class DBBackups
    {
        /// <summary>
        /// The folder of the backups on this machine (the host's setting Databases:BackupFolder).
        /// </summary>
        public static string BackupFolder { get; set; } = "Backups";

        /// <summary>
        /// Backs the database up to pBackupDir + pBackupFilename (&lt;database&gt;_&lt;venue&gt;_&lt;time&gt;.bak in
        /// BackupFolder); a replication slave's backup is a copy only. With pUpload the backup is
        /// uploaded too.
        /// </summary>
        public static bool DataBaseBackup(int pVenueID, bool pIsSymDSSlave, out string pBackupDir, out string pBackupFilename, DateTime pBackupTime, bool pUpload = false)
        {
            string database = DBUtils.DatabaseName();
            pBackupDir = Path.GetFullPath(BackupFolder) + Path.DirectorySeparatorChar;
            pBackupFilename = database + "_" + pVenueID + "_" + pBackupTime.ToString("yyyyMMdd_HHmmss") + ".bak";
            Directory.CreateDirectory(pBackupDir);
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("BACKUP DATABASE [" + database + "] TO DISK = @File WITH INIT" + (pIsSymDSSlave ? ", COPY_ONLY" : ""));
                DB.AddParameter("@File", DbType.String, pBackupDir + pBackupFilename);
                DB.SetCommandTimeout(0);
                DB.ExecuteNonQuery().Wait();
            }
            if (pUpload)
            {
                UploadBackupFile(pBackupDir + pBackupFilename, pBackupFilename);
            }
            return File.Exists(pBackupDir + pBackupFilename);
        }

        /// <summary>
        /// Uploads the file pSource as the online backup pFilename and adds it to the venue's list
        /// of online backups.
        /// </summary>
        public static void UploadBackupFile(string pSource, string pFilename)
        {
            CommunicationWrapper service = new CommunicationWrapper(APIs.WebServices);
            service.Post<int>("/Backups/File?pFilename=" + Uri.EscapeDataString(pFilename), Convert.ToBase64String(File.ReadAllBytes(pSource)));
            int venueID = SdlCache.ActiveVenue.VenueID;
            List<string> names = webBackupNames(venueID);
            names.Remove(pFilename);
            names.Add(pFilename);
            service.Post<int>("/Backups/List?pVenueID=" + venueID, string.Join(",", names));
        }

        /// <summary>
        /// The backup files of the venue on this machine.
        /// </summary>
        public static List<FileInfo> GetBackups(this int pVenueID)
        {
            if (!Directory.Exists(BackupFolder))
            {
                return new List<FileInfo>();
            }
            return new DirectoryInfo(BackupFolder).GetFiles("*_" + pVenueID + "_*.bak").OrderByDescending(pFile => pFile.Name).ToList();
        }

        /// <summary>
        /// Restores the database from the backup pFile (a file of BackupFolder, or with
        /// pFromInternet an online backup that is downloaded first); the message tells how it went.
        /// </summary>
        public static string DataBaseRestore(this string pFile, out bool pSuccess, bool pFromInternet)
        {
            pSuccess = false;
            string fileName = Path.GetFileName(pFile);
            if (pFromInternet && !fileName.DownloadBackupFile())
            {
                return "The online backup " + fileName + " could not be downloaded.";
            }
            string path = Path.GetFullPath(Path.Combine(BackupFolder, fileName));
            if (!File.Exists(path))
            {
                return "The backup " + fileName + " does not exist.";
            }
            string database = DBUtils.DatabaseName();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("RESTORE DATABASE [" + database + "] FROM DISK = @File WITH REPLACE");
                DB.AddParameter("@File", DbType.String, path);
                DB.SetCommandTimeout(0);
                DB.ExecuteNonQuery().Wait();
            }
            // What was cached came from the database before the restore.
            SdlCache.ActiveVenue = null;
            SdlCache.Users = null;
            SdlCache.AppSecurities = null;
            pSuccess = true;
            return "The database " + database + " was restored from " + fileName + ".";
        }

        /// <summary>
        /// The backups of the venue kept online, their names separated by commas.
        /// </summary>
        public static string GetWebBackups(this int pVenueID)
        {
            return string.Join(",", webBackupNames(pVenueID));
        }

        /// <summary>
        /// Downloads the online backup pFilename into BackupFolder; false when it is not online.
        /// </summary>
        public static bool DownloadBackupFile(this string pFilename)
        {
            string content = new CommunicationWrapper(APIs.WebServices).Get<string>("/Backups/File?pFilename=" + Uri.EscapeDataString(pFilename));
            if (string.IsNullOrEmpty(content))
            {
                return false;
            }
            Directory.CreateDirectory(BackupFolder);
            File.WriteAllBytes(Path.Combine(BackupFolder, Path.GetFileName(pFilename)), Convert.FromBase64String(content));
            return true;
        }

        private static List<string> webBackupNames(int pVenueID)
        {
            string names = new CommunicationWrapper(APIs.WebServices).Get<string>("/Backups/List?pVenueID=" + pVenueID);
            return string.IsNullOrEmpty(names) ? new List<string>() : names.Split(',').ToList();
        }
    }
}
