/*
 * Unit tests that call CustomConfigReader in-process. They use Load on JSON written to a temp
 * folder, and SaveToFile followed by Load. xUnit creates a new instance for each test, so the
 * constructor makes a fresh folder and Dispose deletes it with its contents. The tests pin the
 * messages for a missing URI or output folder, the defaults for absent keys, export type names
 * matched in any case, and that a saved password doesn't reach the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ChromeleonDownloader.Tests
{
    public class CustomConfigReaderTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "config-test-" + Guid.NewGuid().ToString("N"));

        public CustomConfigReaderTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Every call writes over the same settings.json, so several loads in one test reuse one
        /// path.
        /// </summary>
        private CustomConfigReader LoadJson(string json)
        {
            var path = Path.Combine(folder, "settings.json");
            File.WriteAllText(path, json);
            return CustomConfigReader.Load(path);
        }

        [Fact]
        public void LoadRejectsMissingUriOrOutputFolder()
        {
            // Each JSON lacks exactly one of the two required keys, so each message names the one
            // that is missing.
            var noUri = Assert.Throws<ArgumentException>(() => LoadJson("{ \"output_folder\": \"out\" }"));
            Assert.Equal("InjectionUri is empty.", noUri.Message);
            var noOutput = Assert.Throws<ArgumentException>(() => LoadJson("{ \"injection_uri\": \"chrom://host/a/b.seq/1.smp\" }"));
            Assert.Equal("OutputFolder is empty.", noOutput.Message);
        }

        [Fact]
        public void LoadFillsDefaults()
        {
            var config = LoadJson("{ \"injection_uri\": \"chrom://host/a/b.seq/1.smp\", \"output_folder\": \"out\" }");
            // Both sides go through DirectoryInfo.FullName, so a relative default resolves against
            // the same current directory.
            Assert.Equal(new DirectoryInfo(CustomConfigReader.DefaultExecPath).FullName, config.ExecPath.FullName);
            // Absent credentials load as empty strings, not null, while absent custom fields stay
            // null.
            Assert.Equal(string.Empty, config.UserCredentials.Username);
            Assert.Equal(string.Empty, config.UserCredentials.Role);
            Assert.Equal(ExportType.Chromatograms, config.ExportType);
            Assert.Null(config.InjectionCustomFields);
            Assert.False(config.IsSampleConfigMode);
        }

        [Fact]
        public void ExportTypeNamesMapInAnyCase()
        {
            Assert.Equal(ExportType.Chromatograms, LoadJson("{ \"injection_uri\": \"chrom://host/x\", \"output_folder\": \"out\", \"export_type\": \"ChromaTograms\" }").ExportType);
            Assert.Equal(ExportType.msData, LoadJson("{ \"injection_uri\": \"chrom://host/x\", \"output_folder\": \"out\", \"export_type\": \"MsData\" }").ExportType);
            // The name "all" maps to Report, not to a member spelled "all".
            Assert.Equal(ExportType.Report, LoadJson("{ \"injection_uri\": \"chrom://host/x\", \"output_folder\": \"out\", \"export_type\": \"all\" }").ExportType);
        }

        [Fact]
        public void SavedSettingsLoadBackWithoutPassword()
        {
            // Both folders are the temp folder, so either loaded folder can be checked against it.
            var saved = new CustomConfigReader(new Uri("chrom://host/a/b.seq/1.smp"), new DirectoryInfo(folder), new DirectoryInfo(folder), "labadmin", "secret", "Analyst", ExportType.Chromatograms, new List<string> { "Batch" });
            var path = Path.Combine(folder, "saved.json");
            saved.SaveToFile(path);
            // The password text must not appear anywhere in the saved file.
            Assert.DoesNotContain("secret", File.ReadAllText(path));

            var loaded = CustomConfigReader.Load(path);
            Assert.Equal(saved.InjectionUri, loaded.InjectionUri);
            Assert.Equal(folder, loaded.OutputFolder.FullName);
            Assert.Equal(folder, loaded.ExecPath.FullName);
            Assert.Equal("labadmin", loaded.UserCredentials.Username);
            Assert.Equal("Analyst", loaded.UserCredentials.Role);
            // IsNullOrEmpty accepts either a null or an empty password after loading.
            Assert.True(string.IsNullOrEmpty(loaded.UserCredentials.Password));
            Assert.Equal(ExportType.Chromatograms, loaded.ExportType);
            Assert.Equal(new[] { "Batch" }, loaded.InjectionCustomFields);
        }
    }
}
