/*
 * Data types for the export. DownloaderException carries an error code, and ExportInfo is the tree
 * that Downloader serializes to meta-info JSON, with one holder per kind of written file and a
 * flag for MS data. ExportInfo starts with empty file names, an empty trace list and HasMsData
 * false, so even an export that writes nothing serializes every part.
 */
using System;
using System.Collections.Generic;

namespace ChromeleonDownloader
{
    /// <summary>
    /// Carries a JalvevoErrorCode that MainForm copies into its result. ErrorCode is that code's
    /// integer value.
    /// </summary>
    internal class DownloaderException : Exception
    {
        /// <summary>
        /// Both this and the inner-exception constructor use JalvevoErrorCode.Error.
        /// </summary>
        public DownloaderException() : this(string.Empty, JalvevoErrorCode.Error)
        {
        }
        /// <summary>
        /// The only constructor that takes an explicit code; each DownloaderException thrown in
        /// Downloader goes through it.
        /// </summary>
        public DownloaderException(string message, JalvevoErrorCode errorCode) : base(message)
        {
            JalvevoErrorCode = errorCode;
        }
        public DownloaderException(string message, Exception inner) : base(message, inner)
        {
            JalvevoErrorCode = JalvevoErrorCode.Error;
        }

        public int ErrorCode => (int)JalvevoErrorCode;
        public JalvevoErrorCode JalvevoErrorCode { get; }
    }

    /// <summary>
    /// Filename is the path after the move to the output folder; an empty name means no raw file
    /// was written.
    /// </summary>
    internal class RawFileInfo
    {
        public RawFileInfo(string filename)
        {
            Filename = filename;
        }

        public string Filename { get; private set; }
    }

    /// <summary>
    /// Pairs a CSV path with the trace metadata written to the JSON next to it.
    /// </summary>
    internal class TraceFileInfo
    {
        public TraceFileInfo(string filename, Trace traceInfo)
        {
            Filename = filename;
            TraceInfo = traceInfo;
        }

        public string Filename { get; private set; }
        public Trace TraceInfo { get; private set; }
    }

    internal class CustomFieldsFileInfo
    {
        public CustomFieldsFileInfo(string filename)
        {
            Filename = filename;
        }

        public string Filename { get; private set; }
    }

    internal class InjectionInfo
    {
        public InjectionInfo(bool hasMsData)
        {
            HasMsData = hasMsData;
        }

        public bool HasMsData { get; private set; }
    }

    internal class ExportInfo
    {
        public ExportInfo()
        {
            RawFileInfo = new RawFileInfo(string.Empty);
            TraceFileInfoList = new List<TraceFileInfo>();
            CustomFieldsFileInfo = new CustomFieldsFileInfo(string.Empty);
            InjectionInfo = new InjectionInfo(false);
        }
        public RawFileInfo RawFileInfo { get; set; }
        /// <summary>
        /// The list itself is never replaced; Downloader only appends to it.
        /// </summary>
        public List<TraceFileInfo> TraceFileInfoList { get; private set; }
        public CustomFieldsFileInfo CustomFieldsFileInfo { get; set; }
        public InjectionInfo InjectionInfo { get; set; }
    }
}
