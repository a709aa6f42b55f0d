/*
 * Plain data shape of the JSON configuration file, with key names taken from the JsonProperty
 * attributes. CustomConfigReader fills it when loading and reads from it when saving.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ChromeleonDownloader
{
    public sealed class CustomConfig
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("injection_uri")]
        public string InjectionUri { get; set; }

        [JsonProperty("output_folder")]
        public string OutputFolder { get; set; }

        [JsonProperty("exec_path")]
        public string ExecPath { get; set; }

        [JsonProperty("user_credentials")]
        public UserCredentials UserCredentials { get; set; }

        [JsonProperty("export_type")]
        public string ExportType { get; set; }

        /// <summary>
        /// This is a public field rather than a property but is still bound to its key by the
        /// attribute; it stays null when the key is absent.
        /// </summary>
        [JsonProperty("injection_custom_fields")]
        public List<string> InjectionCustomFields;

        public CustomConfig()
        {
        }
    }
}
