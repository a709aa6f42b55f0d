/*
 * Runs one export during the form's Load event and then closes the form without showing it,
 * keeping the outcome in DownloaderResult. The result starts as Success with an empty message.
 * Download maps exceptions to codes: out-of-memory, disk-full I/O errors, a DownloaderException's
 * own code, and a generic error for anything else.
 */
using System;
using System.Windows.Forms;

namespace ChromeleonDownloader
{
    internal class DownloaderError
    {
        public DownloaderError(JalvevoErrorCode code, string msg)
        {
            JalvevoErrorCode = code;
            Message = msg;
        }
        public int ErrorCode => (int)JalvevoErrorCode;
        public JalvevoErrorCode JalvevoErrorCode { get; }
        public string Message { get; }
    }

    public partial class MainForm : Form
    {
        internal DownloaderError DownloaderResult { get; private set; }
        private CustomConfigReader Config { get; }
        private bool m_allowShowDisplay = true;

        public MainForm(CustomConfigReader config)
        {
            Config = config;
            InitializeComponent();
            DownloaderResult = new DownloaderError(JalvevoErrorCode.Success, string.Empty);
        }

        protected override void SetVisibleCore(bool value)
        {
            // Once Load clears m_allowShowDisplay, every request to show the form is passed on as
            // false, so the window stays hidden.
            base.SetVisibleCore(m_allowShowDisplay ? value : false);
        }

        private void Download()
        {
            var downloader = new Downloader();
            try
            {
                downloader.Download(Config);
            }
            catch (OutOfMemoryException exc)
            {
                DownloaderResult = new DownloaderError(JalvevoErrorCode.OutOfMemoryError, exc.Message);
            }
            catch (System.IO.IOException exc)
            {
                if (ExceptionUtils.IsDiskFull(exc))
                {
                    DownloaderResult = new DownloaderError(JalvevoErrorCode.DiskFullError, exc.Message);
                }
                else
                {
                    DownloaderResult = new DownloaderError(JalvevoErrorCode.Error, exc.Message);
                }
            }
            catch (DownloaderException exc)
            {
                // Catch order matters: OutOfMemoryException and IOException are caught before this
                // handler, and any other exception falls through to the generic handler below.
                DownloaderResult = new DownloaderError(exc.JalvevoErrorCode, exc.Message);
            }
            catch (Exception exc)
            {
                DownloaderResult = new DownloaderError(JalvevoErrorCode.Error, exc.Message);
            }
            // Reached after any handled exception as well, so the temp folder is deleted in every
            // case.
            downloader.Dispose();
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            Download();
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {

        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Invoke from the UI thread runs Download synchronously, so the result is set before
            // the form closes.
            Invoke((MethodInvoker)Download);
            m_allowShowDisplay = false;
            Close();
        }
    }
}
