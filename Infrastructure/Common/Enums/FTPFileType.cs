namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The folder of the company's FTP server that a file is read from.
    /// </summary>
    public enum FTPFileType
    {
        FTPServerBackups,
        FTPServerDownloads,
        FTPServerDocumentation
    }
}
