/*
 * Exports one Chromeleon injection, resolved from a configured URI, into a set of files. Each
 * signal becomes a CSV of x,y points, MS raw data can become a binary .raw file, sequence and
 * injection fields go to a tab-separated .tsv, and a JSON meta-info file records what was written.
 * Download runs the steps in a fixed order: resolve the injection and its parent sequence, create
 * a unique temp folder, write everything there, move the files to the configured output folder,
 * then print their final paths. The Store methods collect output-folder paths in the shared
 * ExportInfo, which both the JSON and the printed list read, so they must run before
 * SaveMetaInfoFile. Dispose removes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Serilog;
using Thermo.Chromeleon.Sdk.Common;
using Thermo.Chromeleon.Sdk.Interfaces.Data;
using Thermo.Chromeleon.Sdk.Interfaces.Evaluation;
using Thermo.Chromeleon.Sdk.Interfaces.RawData.Collections;
using Thermo.Chromeleon.Sdk.Interfaces.Types;
using Thermo.Chromeleon.Sdk.Interfaces.Types.Collections;

namespace ChromeleonDownloader
{
    /// <summary>
    /// Holds the state of one export: the Init methods set the properties and every later step
    /// reads them. ExportInfo is created once per instance and is only ever added to, so a second
    /// Download on the same instance would still carry the first export's trace entries.
    /// </summary>
    internal sealed class Downloader : IDisposable
    {
        private IInjection Injection { get; set; }
        private ISequence Sequence { get; set; }
        /// <summary>
        /// Unique folder under the system temp path that receives every file first; it is also the
        /// prefix the Store methods swap for the output folder path.
        /// </summary>
        private string TempOutputDir { get; set; }
        private CustomConfigReader Config { get; set; }
        /// <summary>
        /// InjectionName and InjectionNumber are formula results with double quotes stripped;
        /// together they form the base of every output file name.
        /// </summary>
        private string InjectionName { get; set; }
        private string InjectionNumber { get; set; }

        /// <summary>
        /// Lists paths in the order meta-info, traces, raw, custom fields. The raw and
        /// custom-fields entries are left out while their names are still the empty strings that
        /// ExportInfo starts with, so only files actually written appear.
        /// </summary>
        private List<string> SavedFiles
        {
            get
            {
                var result = new List<string>();
                result.Add(ExportInfoFilename);
                if (ExportInfo.TraceFileInfoList.Count > 0)
                {
                    result.AddRange(ExportInfo.TraceFileInfoList.Select(x => x.Filename));
                }
                if (!string.IsNullOrEmpty(ExportInfo.RawFileInfo.Filename))
                {
                    result.Add(ExportInfo.RawFileInfo.Filename);
                }
                if (!string.IsNullOrEmpty(ExportInfo.CustomFieldsFileInfo.Filename))
                {
                    result.Add(ExportInfo.CustomFieldsFileInfo.Filename);
                }
                return result;
            }
        }

        private string ExportInfoFilename { get; set; }

        /// <summary>
        /// Serialized as the meta-info JSON; the Store methods fill it in place rather than
        /// replacing it.
        /// </summary>
        private ExportInfo ExportInfo { get; } = new ExportInfo();

        /// <summary>
        /// Recursively deletes the temp folder. MainForm calls this after Download whether or not
        /// Download threw, so files that were not yet moved out are discarded.
        /// </summary>
        public void Dispose()
        {
            if (!string.IsNullOrEmpty(TempOutputDir) && Directory.Exists(TempOutputDir))
            {
                Directory.Delete(TempOutputDir, true);
            }
        }

        /// <summary>
        /// Gives 32 upper-case hex digits without hyphens, so each run gets a temp folder name of
        /// its own.
        /// </summary>
        private string MakeCanonicalGuid()
        {
            return Guid.NewGuid().ToString("N").ToUpper();
        }

        /// <summary>
        /// Moves every file under src to the same relative path under dest and logs how many were
        /// moved.
        /// </summary>
        private void MoveFolder(string src, string dest)
        {
            var fileCount = 0;
            // Cuts src plus one separator off each enumerated path; e.g. src C:\t\x and file
            // C:\t\x\a.csv give a.csv.
            var srcPrefixLen = src.Length + 1; // for backslash
            var files = Directory.EnumerateFiles(src, "*.*", SearchOption.AllDirectories);
            foreach (var filename in files)
            {
                var relFilename = filename.Substring(srcPrefixLen);
                var newFilename = Path.Combine(dest, relFilename);
                // File.Move refuses an existing target, so a file of the same name already in dest
                // is deleted first and replaced.
                if (File.Exists(newFilename))
                {
                    File.Delete(newFilename);
                }
                File.Move(filename, newFilename);
                fileCount++;
            }
            Log.Information("Successfully moved {0} files to output folder", fileCount);
        }

        /// <summary>
        /// Records a trace file under its output-folder path. When two traces map to the same path,
        /// only the first entry is kept and the second is logged as a warning.
        /// </summary>
        private void StoreTraceFileInfo(string filename, Trace trace)
        {
            // The JSON and the console list describe files after MoveFolder, so the temp prefix is
            // rewritten to the output folder here; the raw and custom-fields Store methods below
            // do the same.
            filename = filename.Replace(TempOutputDir, Config.OutputFolder.FullName);
            if (
                !string.IsNullOrEmpty(filename)
                && ExportInfo.TraceFileInfoList.Any(x => x.Filename == filename)
            )
            {
                Log.Warning("Attempt to add another trace for the same file name " + filename);
            }
            else
            {
                ExportInfo.TraceFileInfoList.Add(new TraceFileInfo(filename, trace));
            }
        }

        private void StoreRawFileInfo(string filename)
        {
            filename = filename.Replace(TempOutputDir, Config.OutputFolder.FullName);
            ExportInfo.RawFileInfo = new RawFileInfo(filename);
        }

        private void StoreCustomFieldsFileInfo(string filename)
        {
            filename = filename.Replace(TempOutputDir, Config.OutputFolder.FullName);
            ExportInfo.CustomFieldsFileInfo = new CustomFieldsFileInfo(filename);
        }

        private void StoreInjectionInfo(bool hasMsData)
        {
            ExportInfo.InjectionInfo = new InjectionInfo(hasMsData);
        }

        /// <summary>
        /// Joins the paths with a comma and a newline inside an ExportedFiles element; e.g. files a
        /// and b give "&lt;ExportedFiles&gt;\na,\nb\n&lt;/ExportedFiles&gt;".
        /// </summary>
        private string SavedFilesToXml()
        {
            var s = string.Join(",\n", SavedFiles);
            return "<ExportedFiles>\n" + s + "\n</ExportedFiles>";
        }

        /// <summary>
        /// Resolves Config.InjectionUri through the SDK item factory. An unresolvable URI becomes a
        /// DownloaderException carrying the invalid-URI code, which MainForm reports as that code.
        /// </summary>
        private void InitInjection()
        {
            var itemFactory = CmSdk.GetItemFactory();
            IInjection injection;
            if (!itemFactory.TryGetItem(Config.InjectionUri, out injection))
            {
                throw new DownloaderException(
                    "Failed to resolve uri:" + Config.InjectionUri,
                    JalvevoErrorCode.ChromeleonInvalidUriError
                );
            }

            Injection = injection;
            // Both values must be set here, because Download builds the base file name from them
            // right after the Init calls.
            InjectionName = EvaluateFormula(Injection, "injection.name");
            InjectionNumber = EvaluateFormula(Injection, "injection.number");
        }

        /// <summary>
        /// Requires the injection's parent to be a sequence; the plain exception thrown otherwise
        /// reaches MainForm as the generic error code.
        /// </summary>
        private void InitSequence()
        {
            var injectionFolder = Injection.Parent as ISequence;
            if (injectionFolder == null)
            {
                throw new Exception("Sequence is null for injection " + Config.InjectionUri);
            }

            Sequence = injectionFolder;
        }

        /// <summary>
        /// Creates a fresh folder named with a fixed prefix and a new GUID under the user's temp
        /// path. Dispose, the Store methods and MoveFolder all depend on TempOutputDir being set
        /// here.
        /// </summary>
        private void InitTempOutputDir()
        {
            TempOutputDir = Path.Combine(
                Path.GetTempPath(),
                "jalvevo-chromeleon-downloader." + MakeCanonicalGuid()
            );
            var dirInfo = Directory.CreateDirectory(TempOutputDir);
            if (!dirInfo.Exists)
            {
                throw new Exception("Failed to create a temp output folder " + TempOutputDir);
            }
        }

        /// <summary>
        /// Removes every .sld file anywhere under the temp folder before the move, so none reach
        /// the output folder. A file that cannot be deleted is only logged, and the export
        /// continues.
        /// </summary>
        private void DeleteSequenceFiles()
        {
            var allFiles = Directory.EnumerateFiles(
                TempOutputDir,
                "*.sld",
                SearchOption.AllDirectories
            );
            foreach (var filename in allFiles)
            {
                try
                {
                    File.Delete(filename);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex.Message);
                }
            }
        }

        /// <summary>
        /// Evaluates a formula on the injection with invariant parsing and returns the result's
        /// text with every double quote removed, so a text "Std" becomes Std.
        /// </summary>
        private string EvaluateFormula(IInjection injection, string formulaText)
        {
            if (injection == null)
            {
                throw new Exception(
                    "Failed to get formulaEvaluation from injection " + injection.Url.AbsoluteUri
                );
            }

            return ((ISupportFormulaEvaluation)injection)
                .Evaluate(formulaText, ParserLocalization.Invariant)
                .ToString()
                .Replace("\"", "");
        }

        /// <summary>
        /// Replaces each character that is invalid in file names, and also spaces and forward
        /// slashes, with an underscore; e.g. "Std 1:A" gives Std_1_A on Windows.
        /// </summary>
        private string NormalizeBaseFilename(string basename)
        {
            var normalized = basename;
            var invalidFSChar = Path.GetInvalidFileNameChars();
            foreach (var chr in invalidFSChar)
            {
                var str = chr.ToString();
                normalized = normalized.Replace(str, "_");
            }

            var charsToReplace = new[] { ' ', '/' };
            foreach (var chr in charsToReplace)
            {
                var str = chr.ToString();
                normalized = normalized.Replace(str, "_");
            }

            return normalized;
        }

        /// <summary>
        /// Builds base-channel-label.csv in outputFolder, adding the label part only when the
        /// trimmed label is non-empty. For example, base Std_1, channel UV_VIS_1 and label 254nm
        /// give Std_1-UV_VIS_1-254nm.csv. The channel and label are normalized together with the
        /// base.
        /// </summary>
        private string MakeTraceFileName(Trace trace, string injectionBase, string outputFolder)
        {
            var filename = string.Format("{0}-{1}", injectionBase, trace.ChannelName);
            var label = trace.Label.Trim();
            if (!string.IsNullOrEmpty(label))
            {
                filename += "-" + label;
            }
            filename = NormalizeBaseFilename(filename);
            return Path.Combine(outputFolder, filename) + ".csv";
        }

        private void SaveTraceFile(string filename, Trace trace, IDataPointList dataPoints)
        {
            var fi = new FileInfo(filename);
            Log.Information("Exporting trace {0} to {1} ...", trace.ToString(), fi.Name);
            // CreateNew fails for a name that an earlier trace of this export already took, so
            // that trace's file is not overwritten.
            using (System.IO.StreamWriter csv = new System.IO.StreamWriter(new FileStream(filename, FileMode.CreateNew)))
            {
                // Writes one "x,y" line per point with five decimals, a dot as decimal separator
                // whatever the locale, and no header. An empty point list gives an empty file.
                for (var i = 0; i < dataPoints.Count; i++)
                {
                    // F5 rounds to five decimals, so 1.234567 is written as 1.23457.
                    var x = dataPoints[i].X.ToString("F5", System.Globalization.CultureInfo.InvariantCulture);
                    var y = dataPoints[i].Y.ToString("F5", System.Globalization.CultureInfo.InvariantCulture);
                    csv.WriteLine(x + "," + y);
                }
            }
        }

        /// <summary>
        /// Gives base-meta-info.json in outputFolder, e.g. Std_1-meta-info.json.
        /// </summary>
        private string MakeMetaInfoFileName(string injectionBase, string outputFolder)
        {
            var filename = string.Format("{0}-meta-info", injectionBase);
            return Path.Combine(outputFolder, filename) + ".json";
        }

        /// <summary>
        /// Writes ExportInfo as indented JSON, with enum values written as their names instead of
        /// numbers. The JSON holds only what the Store calls have recorded before it runs.
        /// </summary>
        private void SaveMetaInfoFile(string filename)
        {
            var fi = new FileInfo(filename);
            Log.Information("Exporting meta info to {0} ...", fi.Name);
            var jsonSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                Converters = { new StringEnumConverter() }
            };
            var json = JsonConvert.SerializeObject(ExportInfo, jsonSettings);
            using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(filename))
            {
                outputFile.WriteLine(json);
            }
        }

        /// <summary>
        /// Logs each trace under the header at warning level, or only the header followed by ":
        /// none" when the list is empty.
        /// </summary>
        private void PrintTraces(string header, List<Trace> traces)
        {
            if (traces.Count > 0)
            {
                Log.Warning(header);
                foreach (var trace in traces)
                {
                    Log.Warning("\t" + trace.ToString());
                }
            }
            else
            {
                Log.Warning(header + ": none");
            }
        }

        /// <summary>
        /// Writes one CSV per entry of Injection.Signals. The list built from the children is used
        /// only to compare counts and to log both lists; it does not decide what is exported.
        /// </summary>
        private void DownloadTraces(string injectionBase)
        {
            Log.Information("Exporting traces...");
            var tracesFromChildren = new List<Trace>();
            foreach (var child in Injection.Children)
            {
                var signal = child as ISignal;
                if (signal != null)
                {
                    var trace = Converters.FromThermoSignalMetaData(signal.Metadata);
                    tracesFromChildren.Add(trace);
                }
            }

            var tracesFromInjectionSignals = new List<Trace>();
            foreach (var signal in Injection.Signals)
            {
                var trace = Converters.FromThermoSignalMetaData(signal.Metadata);
                tracesFromInjectionSignals.Add(trace);
            }

            // Temp hack: For some reasons in some cases there is one more trace in Injection.Signals
            // that does not appear in the Children nodes, whereas all traces are present in the
            // export log message. This was added in order to understand the underlying cause.
            if (tracesFromChildren.Count != tracesFromInjectionSignals.Count)
            {
                if ((tracesFromChildren.Count > 0) || (tracesFromInjectionSignals.Count > 0))
                {
                    Log.Warning("Inconsistency detected between Children nodes and Injection.Signals");
                    PrintTraces("Children traces", tracesFromChildren);
                    PrintTraces("Signal traces", tracesFromInjectionSignals);
                }
            }

            foreach (var signal in Injection.Signals)
            {
                var trace = Converters.FromThermoSignalMetaData(signal.Metadata);
                // Names depend only on base, channel and label, so two signals that share these
                // map to the same file. The second then fails in SaveTraceFile and is logged.
                var filename = MakeTraceFileName(trace, injectionBase, TempOutputDir);
                // A failing write is logged, the trace is not recorded and the loop goes on, so one
                // bad trace does not stop the rest.
                try
                {
                    SaveTraceFile(filename, trace, signal.DataPoints);
                    StoreTraceFileInfo(filename, trace);
                }
                catch (Exception ex)
                {
                    Log.Error(
                        "Failed to write trace file for " + trace.ToString() + ", Details: " + ex.Message
                    );
                }
            }

            Log.Information("Exporting traces: complete");
        }

        /// <summary>
        /// Maps SDK error texts to outcomes by substring search. Disk-space text throws
        /// OutOfMemoryException, a missing raw-export privilege throws a DownloaderException with
        /// its own code, and no-MS-data text is only logged. Texts that match no entry are logged
        /// and skipped. Every thrown message carries all errors joined with commas, not just the
        /// matching one.
        /// </summary>
        private void ThrowCustomExceptionIfNeeded(IEnumerable<string> nativeErrors)
        {
            var translatableErrorMessages = new List<ChromeleonExportError>
            {
                new ChromeleonExportError(
                    ChromeleonExportErrorType.OutOfMemoryError,
                    "There is not enough space on the disk"
                ),
                new ChromeleonExportError(
                    ChromeleonExportErrorType.NoMsDataToExport,
                    "The injection does not contain any MS data to export"
                ),
                new ChromeleonExportError(
                    ChromeleonExportErrorType.MissingPrivilegeExportRawFile,
                    "The privilege \"Export Raw File\" is missing"
                )
            };

            var allErrorsMessage = string.Join(", ", nativeErrors);

            foreach (var nativeError in nativeErrors)
            {
                // FirstOrDefault takes the first table entry whose search text occurs in the
                // error, so when one text contains two search texts, table order decides the
                // outcome.
                var customError = translatableErrorMessages.FirstOrDefault(
                    x => nativeError.Contains(x.SearchText)
                );
                if (customError == null)
                {
                    Log.Warning("Unhandled error: [" + nativeError + "]");
                    continue;
                }
                switch (customError.ErrorType)
                {
                    case ChromeleonExportErrorType.Failure:
                        throw new Exception("Chromeleon error occurred: " + allErrorsMessage);
                    case ChromeleonExportErrorType.OutOfMemoryError:
                        throw new OutOfMemoryException(allErrorsMessage);
                    case ChromeleonExportErrorType.NoMsDataToExport:
                        Log.Warning(nativeError);
                        break;
                    case ChromeleonExportErrorType.MissingPrivilegeExportRawFile:
                        throw new DownloaderException(
                            "Chromeleon error occurred: " + allErrorsMessage,
                            JalvevoErrorCode.MissingPrivilegeExportRawFileError
                        );
                    default:
                        throw new Exception(
                            "Unrecognized Chromeleon error occurred: " + allErrorsMessage
                        );
                }
            }
        }

        /// <summary>
        /// Writes each IMsRawItem child to filename plus .raw, which Download makes the same path
        /// as injectionFilename. SDK data errors and I/O errors become DownloaderExceptions with
        /// their own codes; other exceptions pass through unchanged.
        /// </summary>
        private void ExportMsData(string filename, string injectionFilename)
        {
            Log.Information("Exporting MS data ...");
            var hasMsData = false;
            try
            {
                foreach (var child in Injection.Children)
                {
                    if (child is IMsRawItem)
                    {
                        var msRawItem = child as IMsRawItem;
                        using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(File.Open(filename + ".raw", FileMode.Create)))
                        {
                            msRawItem.WriteBinaryDataTo(bw);
                            hasMsData = true;
                        }
                    }
                }
            }
            catch (DataException ex)
            {
                throw new DownloaderException(
                    "Chromeleon error occurred: " + ex.Message,
                    JalvevoErrorCode.DataExceptionError
                );
            }
            catch (IOException ex)
            {
                throw new DownloaderException(
                    "Failed to write MS data file: " + ex.Message,
                    JalvevoErrorCode.IoError
                );
            }

            // The raw file is recorded only when at least one item was written. Otherwise its name
            // stays empty, and SavedFiles leaves it out.
            if (hasMsData)
            {
                StoreRawFileInfo(injectionFilename);
                Log.Information(
                    "Exporting MS data completed, file: '{0}'",
                    new FileInfo(injectionFilename).Name
                );
            }
            else
            {
                Log.Information("No MS data found.");
            }
        }

        /// <summary>
        /// Maps each custom field's definition name to its text, sorted by name.
        /// SortedDictionary.Add throws if two fields share a name.
        /// </summary>
        private SortedDictionary<string, string> ExtractCustomFields(ICustomFieldCollection customFields)
        {
            var result = new SortedDictionary<string, string>();
            foreach (var field in customFields)
            {
                var key = field.Definition.Name;
                var val = field.ToString();
                result.Add(key, val);
            }
            return result;
        }

        /// <summary>
        /// Reflects over the runtime type's public instance properties. It keeps those whose type
        /// passes IsSimpleType, or is a nullable of such a type, as name mapped to ToString text. A
        /// null value is stored as null.
        /// </summary>
        private SortedDictionary<string, string> PublicProperties(object propHolder)
        {
            var result = new SortedDictionary<string, string>();
            PropertyInfo[] properties = propHolder
                .GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo property in properties)
            {
                if ((property.MemberType == MemberTypes.Property) || (property.MemberType == MemberTypes.Field))
                {
                    Type t = property.PropertyType;
                    if (t.IsSimpleType() || t.IsSimpleNullableType())
                    {
                        result.Add(property.Name, property.GetValue(propHolder)?.ToString());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Emits one line per entry in key order: prefix plus key, a tab, then the value. Null or
        /// whitespace-only values become empty; e.g. prefix Sequence. and Name=Run1 give
        /// "Sequence.Name\tRun1\n".
        /// </summary>
        private string FieldsToString(SortedDictionary<string, string> fields, string prefix)
        {
            var result = new StringBuilder();
            foreach (var key in fields.Keys)
            {
                var val = string.IsNullOrWhiteSpace(fields[key])
                    ? string.Empty
                    : fields[key];
                result.AppendFormat("{0}{1}\t{2}\n", prefix, key, val);
            }
            return result.ToString();
        }

        private SortedDictionary<string, string> SequenceFields()
        {
            var fields = PublicProperties(Sequence);
            // Dotted keys cannot clash with reflected property names, because C# property names
            // contain no dots.
            fields.Add("LastUpdate.StartTime", Sequence.LastUpdate.StartTime.ToString());
            fields.Add("LastUpdate.User.Name", Sequence.LastUpdate.User.Name);
            return fields;
        }

        private SortedDictionary<string, string> InjectionFields()
        {
            var fields = PublicProperties(Injection);
            // Uses the formula result with quotes removed, the same value used in file names.
            fields.Add("Number", InjectionNumber);
            fields.Add("LastUpdate.StartTime", Injection.LastUpdate.StartTime.ToString());
            return fields;
        }

        /// <summary>
        /// Writes the .tsv. The first line holds the sequence name and its ToString text, followed
        /// by four blocks of prefixed fields. WriteLine adds a blank line after each block, because
        /// FieldsToString already ends with a newline. Collecting the fields happens outside the
        /// try, so errors there propagate to Download, while write errors are only logged.
        /// </summary>
        private void DownloadFields(string filename)
        {
            var seqFields = SequenceFields();
            var injFields = InjectionFields();
            var seqCustomFields = ExtractCustomFields(Sequence.CustomFields);
            var injCustomFields = ExtractCustomFields(Injection.CustomFields);
            Log.Information(String.Format("Extracting, sequence fields: {0}", seqFields.Count) +
                String.Format(", sequence custom fields: {0}", seqCustomFields.Count) +
                String.Format(", injection fields: {0}", injFields.Count) +
                String.Format(", injection custom fields: {0}", injCustomFields.Count));
            var seqPrefix = "Sequence.";
            var injPrefix = "Injection.";
            try
            {
                using (System.IO.StreamWriter tsv = new System.IO.StreamWriter(filename))
                {
                    tsv.WriteLine(string.Format("{0}\t{1}", Sequence.Name, Sequence));
                    tsv.WriteLine(FieldsToString(seqFields, seqPrefix));
                    tsv.WriteLine(FieldsToString(seqCustomFields, seqPrefix));
                    tsv.WriteLine(FieldsToString(injFields, injPrefix));
                    tsv.WriteLine(FieldsToString(injCustomFields, injPrefix));
                }
            }
            catch (Exception ex)
            {
                Log.Error(
                    "Exception message: " + MethodBase.GetCurrentMethod().Name + " " + ex.Message
                );
            }

            // An empty file is deleted so it is neither moved nor listed; only a non-empty file is
            // registered in ExportInfo.
            var fileInfo = new FileInfo(filename);
            if (fileInfo.Exists && fileInfo.Length == 0)
            {
                File.Delete(filename);
            }
            else if (fileInfo.Exists)
            {
                StoreCustomFieldsFileInfo(filename);
            }
        }

        private void PrintExportedFileListToConsole()
        {
            Console.WriteLine(SavedFilesToXml());
        }

        /// <summary>
        /// Export proceeds when no custom fields are configured, or when the injection has at least
        /// one of the listed field names. Only names are compared; field values are ignored.
        /// </summary>
        private bool IsExportEnabledByInjectionCustomFields(List<string> userInjectionCustomFields)
        {
            if ((userInjectionCustomFields == null) || (userInjectionCustomFields.Count == 0))
            {
                // Allowed by default
                return true;
            }
            Log.Information("Check if the injection contains any of the following custom fields: " + String.Join(",", userInjectionCustomFields));
            var actualCustomFields = ExtractCustomFields(Injection.CustomFields);
            foreach (string customField in userInjectionCustomFields)
            {
                if (actualCustomFields.ContainsKey(customField))
                {
                    Log.Information("Custom field '" + customField + "' has been detected, export is allowed");
                    return true;
                }
            }
            Log.Information("Custom fields are not found, export will be skipped.");
            return false;
        }

        public void Download(CustomConfigReader config)
        {
            // Config must be set first, because every later step reads it.
            Config = config;
            InitInjection();
            InitSequence();
            // The temp folder is created before the custom-field check, so a skipped export still
            // leaves a folder for Dispose to remove and prints no file list.
            InitTempOutputDir();
            // For example, name "Std 1" and number 3 give Std_1_3, the prefix of every output
            // file.
            var injectionBase = NormalizeBaseFilename(InjectionName + "_" + InjectionNumber);
            var injectionFilename = Path.Combine(TempOutputDir, injectionBase + ".raw");
            var injectionFieldsFilename = Path.Combine(TempOutputDir, injectionBase + ".tsv");

            if (!IsExportEnabledByInjectionCustomFields(config.InjectionCustomFields))
            {
                Log.Information("Export is skipped due to non-matching injection custom fields.");
                return;
            }

            DownloadTraces(injectionBase);
            // The raw file is written only for the msData export type, but HasMsData below is set
            // from the injection's MS raw item count in every case.
            if (Config.ExportType == ExportType.msData)
            {
                var filename = Path.Combine(TempOutputDir, injectionBase);
                ExportMsData(filename, injectionFilename);
            }
            var hasMsData = Injection.MsRawItems.Count != 0;
            StoreInjectionInfo(hasMsData);
            DownloadFields(injectionFieldsFilename);
            var infoFilename = MakeMetaInfoFileName(injectionBase, TempOutputDir);
            SaveMetaInfoFile(infoFilename);
            // Kept outside ExportInfo because the JSON is already written and does not list
            // itself; SavedFiles adds it first.
            ExportInfoFilename = infoFilename.Replace(TempOutputDir, Config.OutputFolder.FullName);
            // The .sld files are removed before the move, and the list is printed only once every
            // file is in the output folder.
            DeleteSequenceFiles();
            MoveFolder(TempOutputDir, Config.OutputFolder.FullName);
            PrintExportedFileListToConsole();
        }
    }
}
