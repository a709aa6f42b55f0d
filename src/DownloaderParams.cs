using System;
using System.IO;

namespace ChromeleonDownloader
{
    /// <summary>
    /// Bundles credentials, source and template locations, output folder and export type into one
    /// value; private setters let outside code read but not change them.
    /// </summary>
    public class DownloaderParams
    {
        /// <summary>
        /// Each argument is stored as given, without checks; omitting reportTemplateUri leaves
        /// ReportTemplateUri null.
        /// </summary>
        public DownloaderParams(string username, string password, string role, Uri injectionUri, DirectoryInfo outputFolder, ExportType exportType, Uri reportTemplateUri = null)
        {
            Username = username;
            Password = password;
            Role = role;
            InjectionUri = injectionUri;
            ReportTemplateUri = reportTemplateUri;
            OutputFolder = outputFolder;
            this.ExportType = exportType;
        }

        public string Username { get; private set; }
        public string Password { get; private set; }
        public string Role { get; private set; }
        public Uri InjectionUri { get; private set; }
        public Uri ReportTemplateUri { get; private set; }
        public DirectoryInfo OutputFolder { get; private set; }
        public ExportType ExportType { get; private set; }

    }
}
