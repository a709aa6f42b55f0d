/*
 * Defines the export choices, time units and error codes shared by the downloader;
 * JalvevoErrorCode values serve as process exit codes in Main, such as 0 for success, 10 for
 * general errors and 20 when logging cannot start.
 */
namespace ChromeleonDownloader
{
    public enum ExportType
    {
        All, Chromatograms, Report, msData
    }

    enum Unit
    {
        Minute, Second
    }

    enum JalvevoErrorCode
    {
        Success = 0,
        Error = 10,
        LogInitializationError = 20,
        OutOfMemoryError = 30, 
        DiskFullError = 40,
        IoError = 45,
        ChromeleonLogonError = 101,
        ChromeleonInvalidUriError = 102,
        MissingPrivilegeExportRawFileError = 103,
        DataExceptionError = 104
    }

    enum ChromeleonExportErrorType
    {
        Failure,
        OutOfMemoryError,
        NoMsDataToExport,
        MissingPrivilegeExportRawFile
    }
}
