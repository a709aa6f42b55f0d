/*
 * Runs as a command-line tool that either writes a sample JSON settings file or logs on through
 * CmSdk and runs a download window. Main starts a daily rolling Serilog file first, then
 * ReadArguments builds a CustomConfigReader. Outside sample mode, RunDownloader opens the SDK
 * scope, gets credentials through InitCredentials and shows MainForm. Credentials come from a
 * keychain executable run as a child process, falling back to the settings file. Failures inside
 * Main's main try block become integer exit codes from JalvevoErrorCode, and logging is closed
 * just before returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using CommandLine;
using Newtonsoft.Json;
using Serilog;
using Thermo.Chromeleon.Sdk.Common;
using Thermo.Chromeleon.Sdk.DomainObjects;
using Thermo.Chromeleon.Sdk.Interfaces.SdkCommon;
using Thermo.Chromeleon.Sdk.Interfaces.UserManagement;

namespace ChromeleonDownloader
{
    internal class Program
    {
        /// <summary>
        /// Creates the log folder under local application data, named after the application's
        /// company and product, and points the global Log.Logger at a file sink that rolls daily
        /// and keeps the last 31 files. With a daily interval, Serilog inserts the date between the
        /// trailing dash and the .log extension. Any exception here propagates to Main, which
        /// returns LogInitializationError (20).
        /// </summary>
        private static void InitializeLogging()
        {
            string logFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Application.CompanyName, Application.ProductName);

            string logFilePath = Path.Combine(logFolderPath, Application.ProductName + "-.log");

            var logFolder = new DirectoryInfo(logFolderPath);


            if (!logFolder.Exists)
            {
                logFolder.Create();
            }

            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(logFilePath, Serilog.Events.LogEventLevel.Verbose, "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", rollingInterval: RollingInterval.Day, retainedFileCountLimit: 31)
                .CreateLogger();

            // The blank line and banner mark where each run starts, since runs on the same day
            // append to the same file.
            Log.Information(string.Empty);
            Log.Information("************************************************************");
            Log.Information("STARTED: " + Application.ProductName);
            Log.Information("************************************************************");
        }

        /// <summary>
        /// CloseAndFlush writes out buffered events and disposes the logger, so this has to be the
        /// last logging call.
        /// </summary>
        private static void TerminateLogging()
        {
            Log.Information("STOPPED: " + Application.ProductName);
            Log.CloseAndFlush();
        }

        /// <summary>
        /// Exactly one of the two arguments must be given. Example mode writes a sample settings
        /// file and returns its settings, and standard mode loads the given file. In standard mode
        /// the output and exec folders must exist, or an ArgumentException is thrown.
        /// </summary>
        private static CustomConfigReader ReadArguments(string[] args)
        {

            var argExampleConfigFileFolder = string.Empty;
            var argConfigFilePath = string.Empty;

            // parse args
            Parser.Default.ParseArguments<Options>(args).WithParsed(
                o =>
                {
                    argExampleConfigFileFolder = o.ExampleConfigFileFolder;
                    argConfigFilePath = o.ConfigFilePath;
                });

            // log arg values
            Log.Information("Command arguments:");
            Log.Information(string.Format("\tExampleConfigFileFolder={0}", argExampleConfigFileFolder));
            Log.Information(string.Format("\tConfigFilePath={0}", argConfigFilePath));


            bool isExampleConfigFileModeSpecified = !string.IsNullOrEmpty(argExampleConfigFileFolder);
            bool isConfigFilePathSpecified = !string.IsNullOrEmpty(argConfigFilePath);

            // must select one mode and one mode only
            if (isExampleConfigFileModeSpecified && isConfigFilePathSpecified)
            {
                throw new ArgumentException("ExampleConfigFileFolder and ConfigFilePath are mutually excluded, please provide only one of them");
            }

            if (!isExampleConfigFileModeSpecified && !isConfigFilePathSpecified)
            {
                throw new ArgumentException("ExampleConfigFileFolder and ConfigFilePath cannot be empty at the same time, please provide one or another");
            }

            // load the configuration file
            CustomConfigReader config = null;

            // standard mode
            if (isConfigFilePathSpecified)
            {
                if (File.Exists(argConfigFilePath))
                {
                    config = CustomConfigReader.Load(argConfigFilePath);
                }
                else
                {
                    throw new ArgumentException("ConfigFilePath points to a non-existing location.");
                }
            }
            else // sample config file
            {
                if (Directory.Exists(argExampleConfigFileFolder))
                {
                    // The sample settings point at an output folder that may not exist here, so the
                    // folder checks below are only for standard mode.
                    config = new CustomConfigReader(new Uri("chrom://workstation.example/ChromeleonLocal/ExampleProject/210518_TMS_00423/210518_TMS_00423.seq/795.smp"), new DirectoryInfo("V:/Chromeleon Downloader"), new DirectoryInfo(CustomConfigReader.DefaultExecPath), string.Empty, string.Empty, string.Empty, ExportType.All, new List<string>(), true);

                    // The sample file always gets this fixed name inside the given folder; because
                    // this returns early, Main has to tell sample mode apart through
                    // IsSampleConfigMode.
                    config.SaveToFile(Path.Combine(argExampleConfigFileFolder, "JalveVo-Chromeleon-Downloader-Sample-Config.json"));
                    return config;
                }
                else
                {
                    throw new ArgumentException("ExampleConfigFileFolder points to a non-existing location.");
                }
            }

            // arg verification
            if (!config.OutputFolder.Exists)
            {
                throw new ArgumentException("Output folder doesn't exist");
            }

            if (!config.ExecPath.Exists)
            {
                throw new ArgumentException("Exec path folder doesn't exist");
            }

            return config;
        }


        /// <summary>
        /// Runs the executable hidden, from its own folder, with output and error redirected, and
        /// waits up to timeoutMilliseconds. It returns only the first line of standard output:
        /// output "name\r\nmore" yields "name", and empty output yields an empty string because
        /// ReadLine returns null. A timeout kills the process and throws TimeoutException. A
        /// nonzero exit code throws InvalidOperationException carrying the error text. These, with
        /// FileNotFoundException, are the types InitCredentials catches.
        /// </summary>
        private static string RunKeyChainProcess(string pathToExe, string arguments, int timeoutMilliseconds = 5000)
        {
            var fileInfo = new FileInfo(pathToExe);
            if (!fileInfo.Exists)
            {
                throw new FileNotFoundException($"Executable not found: {pathToExe}");
            }
            var executableName = fileInfo.Name;

            using (var process = new Process())
            {
                process.StartInfo.FileName = fileInfo.FullName;
                process.StartInfo.Arguments = arguments;
                process.StartInfo.WorkingDirectory = fileInfo.DirectoryName;

                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                // Redirecting output and error requires UseShellExecute to be false.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;

                process.Start();
                var exited = process.WaitForExit(timeoutMilliseconds);
                if (!exited)
                {
                    process.Kill();
                    throw new TimeoutException($"Process {executableName} timed out.");
                }
                process.WaitForExit();

                var outputString = process.StandardOutput.ReadToEnd();
                var errorString = process.StandardError.ReadToEnd();

                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"Process {executableName} failed with code {process.ExitCode}. Error: {errorString}");
                }

                using (var reader = new StringReader(outputString))
                {
                    return reader.ReadLine() ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// Checks the configured exec folder before DefaultExecPath and returns the first path
        /// where the keychain executable exists, so a copy in the exec folder takes precedence over
        /// the installed one. When neither exists, InitCredentials logs the exception at
        /// information level and uses the settings file.
        /// </summary>
        private static string GetKeychainUtilityPath(CustomConfigReader config)
        {
            var locations = new List<string>
            {
                // First check if there is an executable in the configured exec path
                Path.Combine(config.ExecPath.FullName, CustomConfigReader.KeychainExe),
                // Secondly check if there is an executable in the installation folder
                Path.Combine(CustomConfigReader.DefaultExecPath, CustomConfigReader.KeychainExe)
            };

            foreach (var location in locations)
            {
                if (File.Exists(location))
                {
                    return location;
                }
            }

            throw new FileNotFoundException($"{CustomConfigReader.KeychainExe} not found");
        }

        /// <summary>
        /// Both out values are set on every path. A successful keychain run is used as is, even
        /// when it returns empty strings, and an empty username later makes RunDownloader log on
        /// with previous credentials. A missing utility, a timeout or a nonzero exit falls through
        /// to the settings file values. These replace anything read before the failure, for example
        /// a username read just before the password call timed out. Any other exception is not
        /// caught here and reaches Main.
        /// </summary>
        private static void InitCredentials(CustomConfigReader config, out string username, out string password)
        {
            username = string.Empty;
            password = string.Empty;

            try
            {
                var keychainUtilityPath = GetKeychainUtilityPath(config);

                // Retrieve a secret from Generic Credentials Keychain Utility
                username = RunKeyChainProcess(keychainUtilityPath, "--read --namespace=JalvevoChromeleonCredentials --key=username");
                password = RunKeyChainProcess(keychainUtilityPath, "--read --namespace=JalvevoChromeleonCredentials --key=password");

                Log.Information("Using credentials retrieved by " + keychainUtilityPath);

                return;
            }
            catch (FileNotFoundException e)
            {
                Log.Information(e.Message);
            }
            catch (TimeoutException e)
            {
                Log.Error(e.Message);
            }
            catch (InvalidOperationException e)
            {
                Log.Error(e.Message);
            }

            // Failover if the Keychain utility is not present or fails: use credentials from the configuration file
            Log.Information("Using credentials from config");
            username = config.UserCredentials.Username;
            password = config.UserCredentials.Password;
        }

        /// <summary>
        /// Opens the SDK scope, logs on, and shows MainForm, returning the result the form stored.
        /// A logon exception is rewrapped as ChromeleonLogonError (101). If logon returns without
        /// error but IsLoggedOn is false, the scope is disposed and the same code is thrown with a
        /// fixed message. Visual styles are set first because they must be applied before any
        /// window is created.
        /// </summary>
        private static DownloaderError RunDownloader(CustomConfigReader config)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            // cmSdkScope needs to be instantiated before the first CM access (Cm.CmSdk.Logon)!
            using (var cmSdkScope = new CmSdkScope())
            {
                Log.Information("CM7 SDK Scope initialized");

                bool isUserModeEnabled = CmSdk.Logon.IsUserModeEnabled;

                Log.Information(string.Format("CM7 user mode enabled: {0}", isUserModeEnabled));

                InitCredentials(config, out string username, out string password);

                if(string.IsNullOrEmpty(username))
                {
                    // do logon with previous credentials
                    CmSdk.Logon.DoLogon();
                }
                else
                {
                    IEnumerable<IRole> roles = CmSdk.Logon.AvailableRoles;
                    // The role is matched by exact name among AvailableRoles; a blank configured
                    // role, or a name with no match, passes null to DoSilentLogon.
                    IRole role = string.IsNullOrWhiteSpace(config.UserCredentials.Role) ? null : roles.FirstOrDefault(x => x.Name == config.UserCredentials.Role);
                    try
                    {
                        CmSdk.Logon.DoSilentLogon(username, password, role);
                    }
                    catch (Exception ex)
                    {
                        throw new DownloaderException(ex.Message, JalvevoErrorCode.ChromeleonLogonError);
                    }
                }

                // check if we really do have a connection now
                if (CmSdk.Logon.IsLoggedOn)
                {
                    Log.Information("CM7 logon successful");

                    var mainForm = new MainForm(config);

                    // Application.Run blocks until the form closes, so DownloaderResult is read
                    // only after the form has finished its work.
                    System.Windows.Forms.Application.Run(mainForm);

                    return mainForm.DownloaderResult;
                }
            }

            throw new DownloaderException("CM7 logon has failed", JalvevoErrorCode.ChromeleonLogonError);
        }

        /// <summary>
        /// Receives exceptions thrown on the UI thread while MainForm runs. Because Main selects
        /// CatchException mode, these are only logged and the message loop continues, so they do
        /// not change the exit code.
        /// </summary>
        private static void MyCommonExceptionHandlingMethod(object sender, ThreadExceptionEventArgs t)
        {
            Log.Error(t.Exception.Message);
        }

        [STAThread]
        static int Main(string[] args)
        {
            // The exception mode must be set before any window is created, which is why it comes
            // first in Main.
            System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            System.Windows.Forms.Application.ThreadException += new ThreadExceptionEventHandler(MyCommonExceptionHandlingMethod);

            try
            {
                // If logging cannot start, Main returns 20 at once, without parsing arguments or
                // writing any log.
                InitializeLogging();
            }
            catch (Exception)
            {
                return (int)JalvevoErrorCode.LogInitializationError;
            }

            int exitValue = (int)JalvevoErrorCode.Success;

            try
            {
                var config = ReadArguments(args);

                // only run the downloader part if we are not doing config file generation
                if (config.IsSampleConfigMode == false)
                {
                    var downloaderResult = RunDownloader(config);

                    if (downloaderResult.JalvevoErrorCode == JalvevoErrorCode.Success)
                    {
                        Log.Information("Download successful");
                    }
                    else
                    {
                        Log.Error(downloaderResult.Message);
                        exitValue = downloaderResult.ErrorCode;
                    }
                }
            }
            catch (DownloaderException ex)
            {
                exitValue = ex.ErrorCode;
                Log.Error(ex.Message);
            }
            catch (Exception ex)
            {
                exitValue = (int)JalvevoErrorCode.Error;
                Log.Error(ex.Message);
            }

            Log.Information("Exit value = " + exitValue);

            try
            {
                TerminateLogging();
            }
            catch (Exception) { }

            return exitValue;
        }

        /// <summary>
        /// Bound by the command-line parser: -e or --config-example names the folder for the sample
        /// file, and -c or --config names the settings file. Both are optional here because
        /// ReadArguments enforces that exactly one is given.
        /// </summary>
        public class Options
        {
            [Option('e', "config-example", Required = false, HelpText = "Generate an example of config file at the provided path.")]
            public string ExampleConfigFileFolder { get; set; }

            [Option('c', "config", Required = false, HelpText = "Location of the json configuration file.")]
            public string ConfigFilePath { get; set; }
        }
    }
}
