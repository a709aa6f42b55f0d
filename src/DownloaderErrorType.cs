/*
 * Enumerates outcomes: success, general error, memory or disk exhaustion.
 */
namespace ChromeleonDownloader
{
    public enum DownloaderErrorType
    {
        /// <summary>
        /// First member, value zero, so default instances read as Success.
        /// </summary>
        Success,
        Error,
        OutOfMemoryError,    
        DiskFullError
    };
}
