/*
 * Builds one isolated run of the exe for the tests. Each instance makes a temp folder with an
 * output subfolder. It points SDK_DATA_FOLDER at the example data and XDG_DATA_HOME at a logs
 * folder inside the temp folder. Tests may add to Variables before calling Run, which passes them
 * to a mono process, captures standard output into Output and returns the exit code. Log and
 * OutputFiles inspect what the run left behind, and Dispose deletes the whole temp folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ChromeleonDownloader.Tests
{
    /// <summary>
    /// Runs the built exe under Mono as a user does, in a temp folder of its own, with the SDK
    /// stand-in pointed at the example data and the log written under that folder.
    /// </summary>
    internal sealed class ExeRun : IDisposable
    {
        /// <summary>
        /// The example folder is found once per test process by walking up from the test binaries.
        /// If no ancestor holds stubs/example, folder.Parent eventually becomes null and the type
        /// fails to initialise.
        /// </summary>
        public static readonly string ExampleFolder = FindExampleFolder();

        public ExeRun()
        {
            Folder = Path.Combine(Path.GetTempPath(), "downloader-test-" + Guid.NewGuid().ToString("N"));
            OutputFolder = Path.Combine(Folder, "output");
            Directory.CreateDirectory(OutputFolder);
            Variables["SDK_DATA_FOLDER"] = Path.Combine(ExampleFolder, "data");
            Variables["XDG_DATA_HOME"] = Path.Combine(Folder, "logs");
        }

        public string Folder { get; }
        public string OutputFolder { get; }
        public Dictionary<string, string> Variables { get; } = new Dictionary<string, string>();
        public string Output { get; private set; }

        /// <summary>
        /// Single throws unless exactly one .log file exists under the logs folder, so Log is read
        /// only after a run that wrote a log.
        /// </summary>
        public string Log => File.ReadAllText(Directory.GetFiles(Variables["XDG_DATA_HOME"], "*.log", SearchOption.AllDirectories).Single());

        private static string FindExampleFolder()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "stubs", "example")))
            {
                folder = folder.Parent;
            }
            return Path.Combine(folder.FullName, "stubs", "example");
        }

        /// <summary>
        /// Writes the example settings with this run's output folder and exec path, after edit.
        /// </summary>
        public string WriteSettings(Action<JObject> edit = null)
        {
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(ExampleFolder, "settings.json")));
            // The output folder and exec path are set before edit runs, so an edit can still
            // override them, as the credential tests do with exec_path.
            settings["output_folder"] = OutputFolder;
            settings["exec_path"] = Folder;
            edit?.Invoke(settings);
            // The path is the same on every call, so each WriteSettings replaces the file written
            // before it.
            var path = Path.Combine(Folder, "settings.json");
            File.WriteAllText(path, settings.ToString());
            return path;
        }

        public int Run(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ChromeleonDownloader.exe");
            // Every argument is wrapped in double quotes, so a path with spaces stays one
            // argument. For example, Run("-c", p) starts mono with "…/ChromeleonDownloader.exe"
            // "-c" "p".
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(x => "\"" + x + "\"")))
            {
                WorkingDirectory = Folder,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            foreach (var variable in Variables)
            {
                // These entries add to or replace the inherited environment for the child only.
                start.EnvironmentVariables[variable.Key] = variable.Value;
            }
            using (var process = Process.Start(start))
            {
                // Standard output is read to the end before WaitForExit, so the child can't block
                // on a full output pipe.
                Output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public string[] OutputFiles()
        {
            // Names are sorted ordinally, so the order is the same under any culture, and the
            // tests' expected arrays rely on it.
            return Directory.GetFiles(OutputFolder).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal).ToArray();
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
