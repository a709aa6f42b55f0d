/*
 * Pairs an export error category with a search text; both are set once in the constructor and are
 * read-only afterwards.
 */
namespace ChromeleonDownloader
{
    internal class ChromeleonExportError
    {
        public ChromeleonExportError(ChromeleonExportErrorType errorType, string searchText)
        {
            ErrorType = errorType;
            SearchText = searchText;
        }

        public ChromeleonExportErrorType ErrorType { get; private set; }

        public string SearchText { get; private set; }
    }
}
