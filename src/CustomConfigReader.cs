/*
 * Turns a JSON configuration file into typed settings, or writes typed settings back out as JSON.
 * Load deserializes the text into CustomConfig, logs the result, warns about obsolete keys, checks
 * the required fields, and converts the strings into Uri, DirectoryInfo, UserCredentials and
 * ExportType values exposed as read-only properties. The public constructor builds the typed
 * values directly instead. SaveToFile copies them back into CustomConfig and serializes it with
 * its keys in alphabetical order.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;

namespace ChromeleonDownloader
{
    public sealed class CustomConfigReader
    {
        public static readonly string KeychainExe = "JalveVo-Keychain-Manager.exe";
        /// <summary>
        /// Used by ConvertJsonToDomain when exec_path is missing or empty.
        /// </summary>
        public static readonly string DefaultExecPath = @"C:\Program Files\LantaRa\JALVEVO-Suite\Base";

        public CustomConfigReader(
            Uri injectionUri,
            DirectoryInfo outputFolder,
            DirectoryInfo execPath,
            string username,
            string password,
            string role,
            ExportType exportType,
            List<string> injectionCustomFields,
            bool isSampleConfigMode = true)
        {
            // Fixed at "2" for readers made by this constructor; SaveToFile writes it to the
            // version key.
            Version = "2";
            InjectionUri = injectionUri;
            OutputFolder = outputFolder;
            ExecPath = execPath;
            // The fresh CustomConfig holds only the credentials until SaveToFile copies the
            // remaining values into it.
            CustomConfig = new CustomConfig();
            UserCredentials = new UserCredentials(username, password, role);
            CustomConfig.UserCredentials = UserCredentials;
            ExportType = exportType;
            InjectionCustomFields = injectionCustomFields;
            IsSampleConfigMode = isSampleConfigMode;
        }

        // Property to store the version
        public string Version { get; private set; }

        // Property to store whether the config is just a sample or NOT
        public bool IsSampleConfigMode { get; private set; }

        /// <summary>
        /// Set only through the private constructor used by Load, so readers made by the public
        /// constructor leave it null.
        /// </summary>
        public string ConfigFilePath { get; private set; }

        // User defined properties 
        public Uri InjectionUri { get; private set; }

        public DirectoryInfo OutputFolder { get; private set; }

        public DirectoryInfo ExecPath { get; private set; }

        public Uri ReportTemplateUri { get; private set; }

        public UserCredentials UserCredentials { get; private set; }

        public ExportType ExportType { get; private set; }

        public List<string> InjectionCustomFields { get; private set; }

        private CustomConfig CustomConfig { get; set; }

        /// <summary>
        /// Used only by Load, which fills the typed properties afterwards through
        /// ConvertJsonToDomain.
        /// </summary>
        private CustomConfigReader(string configFilePath)
        {
            ConfigFilePath = configFilePath;
        }

        /// <summary>
        /// Only injection_uri and output_folder are required, and a null or empty value in either
        /// throws. A non-empty but malformed URI passes this check and fails later in
        /// ConvertJsonToDomain.
        /// </summary>
        public static void ValidateArguments(CustomConfig customConfig)
        {
            if (string.IsNullOrEmpty(customConfig.InjectionUri))
            {
                throw new System.ArgumentException("InjectionUri is empty.");
            }

            if (string.IsNullOrEmpty(customConfig.OutputFolder))
            {
                throw new System.ArgumentException("OutputFolder is empty.");
            }
        }

        private static void ConvertJsonToDomain(CustomConfigReader config)
        {
            // The Uri constructor throws UriFormatException for a relative or malformed string.
            config.InjectionUri = new Uri(config.CustomConfig.InjectionUri);
            config.OutputFolder = new DirectoryInfo(config.CustomConfig.OutputFolder);
            // Example: a missing exec_path gives DefaultExecPath, while "D:\Tools" gives that
            // folder; neither is checked for existence.
            config.ExecPath = string.IsNullOrEmpty(config.CustomConfig.ExecPath) ? new DirectoryInfo(DefaultExecPath) : new DirectoryInfo(config.CustomConfig.ExecPath);
            // When user_credentials is missing, all three fields become empty strings instead of
            // the object being null.
            config.UserCredentials = config.CustomConfig.UserCredentials == null ? new UserCredentials(string.Empty, string.Empty, string.Empty) : new UserCredentials(config.CustomConfig.UserCredentials.Username, config.CustomConfig.UserCredentials.Password, config.CustomConfig.UserCredentials.Role);
            // Only an empty value or "chromatograms" in any case selects Chromatograms, and
            // "msdata" in any case selects msData; every other string, including misspellings,
            // selects Report.
            config.ExportType = string.IsNullOrEmpty(config.CustomConfig.ExportType) || config.CustomConfig.ExportType.ToLower() == "chromatograms" ? ExportType.Chromatograms : config.CustomConfig.ExportType.ToLower() == "msdata" ? ExportType.msData : ExportType.Report;
            // The list is shared with CustomConfig rather than copied, and it is null when the key
            // is absent.
            config.InjectionCustomFields = config.CustomConfig.InjectionCustomFields;
        }

        /// <summary>
        /// The raw text is parsed a second time as a JObject, because unknown keys are dropped by
        /// deserialization and cannot be seen on CustomConfig.
        /// </summary>
        private static void CheckObsoleteFields(string jsonContent)
        {
            List<string> obsoleteFields = new List<string>() { "report_template_uri" };

            try
            {
                JObject jsonConfig = JObject.Parse(jsonContent);

                foreach (var field in obsoleteFields)
                {
                    // ContainsKey compares names exactly, so a key written as
                    // "Report_Template_Uri" is not reported.
                    if (jsonConfig.ContainsKey(field))
                    {
                        Log.Warning($"Please remove the obsoleted field: {field} from configuration");
                    }
                }
            }
            catch (JsonException e)
            {
                // Parse problems here are only printed to the console and never stop loading,
                // since deserialization has already succeeded by this point.
                Console.WriteLine($"JSON parsing error: {e.Message}");
            }
            catch (Exception e)
            {
                Console.WriteLine($"Unexpected error while reading JSON config: {e.Message}");
            }
        }

        // Method to load settings from a JSON file.
        public static CustomConfigReader Load(string configFilePath)
        {
            CustomConfigReader settings = new CustomConfigReader(configFilePath);
            settings.CustomConfig = new CustomConfig();

            if (!File.Exists(configFilePath))
            {
                // The path itself becomes the exception message.
                throw new FileNotFoundException(configFilePath);
            }

            JsonSerializerSettings jsonSettings = new JsonSerializerSettings
            {
                MissingMemberHandling = MissingMemberHandling.Ignore // Ignore the properties in user config that are not defined (i.e. loadable) in code
            };

            string jsonContent = string.Empty;
            try
            {
                jsonContent = File.ReadAllText(configFilePath);
                // Read or parse failures are logged, then rethrown with a bare throw so the
                // original stack trace is kept.
                settings.CustomConfig = JsonConvert.DeserializeObject<CustomConfig>(jsonContent, jsonSettings);
            }
            catch (Exception e)
            {
                Log.Error($"Error reading JSON file: {e.Message}");
                throw;
            }

            // The logged JSON leaves out the password because of its JsonIgnore attribute, and it
            // also leaves out any unknown keys from the file.
            var serializedJson = JsonConvert.SerializeObject(settings.CustomConfig, Formatting.Indented, jsonSettings);
            Log.Information($"Read configuration:\n{serializedJson}");

            CheckObsoleteFields(jsonContent);

            // This must run before ConvertJsonToDomain, so that an empty injection_uri or
            // output_folder gives a named ArgumentException instead of failing inside the Uri or
            // DirectoryInfo constructors.
            ValidateArguments(settings.CustomConfig);

            ConvertJsonToDomain(settings);

            return settings;
        }

        // Method to save settings to a JSON file.
        public void SaveToFile(string path)
        {
            // Copies the typed values back into the JSON shape. Credentials are not copied here,
            // so the file gets whatever CustomConfig.UserCredentials already holds.
            CustomConfig.Version = Version;
            CustomConfig.InjectionUri = InjectionUri.ToString();
            CustomConfig.OutputFolder = OutputFolder.ToString();
            CustomConfig.ExecPath = ExecPath.ToString();
            // Example: ExportType.msData becomes "msdata" and Report becomes "report", and
            // ConvertJsonToDomain maps both strings back to the same values.
            CustomConfig.ExportType = ExportType.ToString().ToLower();
            CustomConfig.InjectionCustomFields = InjectionCustomFields;

            JsonSerializerSettings jsonSettings = new JsonSerializerSettings
            {
                ContractResolver = new OrderedContractResolver() // Ensure the properties are serialized in alphabetical order for better readability
            };

            try
            {
                string json = JsonConvert.SerializeObject(this.CustomConfig, Formatting.Indented, jsonSettings);
                // WriteAllText creates the file or overwrites an existing one at path.
                File.WriteAllText(path, json);
            }
            catch (Exception e)
            {
                Log.Error($"Error saving JSON config file: {e.Message}");
                throw;
            }

            Log.Information($"JSON config file has been saved to {path}");
        }
    }
}
