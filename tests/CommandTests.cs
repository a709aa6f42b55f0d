/*
 * End-to-end tests that start the built exe through ExeRun and check its exit code, the files it
 * writes, its standard output and its log. Each test gets its own temp folder from ExeRun, which
 * is deleted on dispose. Settings come from the example settings through WriteSettings and are
 * passed with -c, while -e takes a folder to write sample settings into. The exit codes pinned
 * here are 0 for success, 10 for bad arguments or settings, and 102 for an injection URI that
 * resolves to nothing.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ChromeleonDownloader.Tests
{
    public class CommandTests
    {
        [Fact]
        public void ExampleCommandWritesSampleSettings()
        {
            using (var run = new ExeRun())
            {
                // The sample's output folder doesn't exist here, which only a download needs.
                Assert.Equal(0, run.Run("-e", run.Folder));
                // The test expects the exe to write exactly this file name into the folder given
                // to -e. Loading it through CustomConfigReader shows the file parses, keeps the
                // chrom scheme and keeps the sample output folder unchanged.
                var config = CustomConfigReader.Load(Path.Combine(run.Folder, "JalveVo-Chromeleon-Downloader-Sample-Config.json"));
                Assert.Equal("chrom", config.InjectionUri.Scheme);
                Assert.Equal("V:/Chromeleon Downloader", config.OutputFolder.ToString());
                // Log reads the single .log file under this run's XDG_DATA_HOME, so this also
                // proves the run wrote a log there.
                Assert.Contains("STARTED", run.Log);
            }
        }

        [Fact]
        public void ConfigCommandExportsExampleInjection()
        {
            using (var run = new ExeRun())
            {
                Assert.Equal(0, run.Run("-c", run.WriteSettings()));
                // The names are listed in ordinal order because OutputFiles sorts that way and
                // Assert.Equal compares arrays in order. For example, "-P" sorts before "-U",
                // which sorts before "-m", because 'P' < 'U' < 'm' in code-point order. "-m" sorts
                // before "1.tsv" because '-' (0x2D) is lower than '.' (0x2E).
                var expected = new[] { "Blank_1_1-Pressure.csv", "Blank_1_1-UV_VIS_1-254nm.csv", "Blank_1_1-meta-info.json", "Blank_1_1.tsv" };
                Assert.Equal(expected, run.OutputFiles());
                // Output holds the captured standard output, which starts with the ExportedFiles
                // tag and names every file by its full path under the run's output folder.
                Assert.StartsWith("<ExportedFiles>", run.Output);
                foreach (var file in expected)
                {
                    Assert.Contains(Path.Combine(run.OutputFolder, file), run.Output);
                }
                // Index 1 is the second line of the trace file: an X,Y pair written with five
                // decimals and separated by a comma.
                Assert.Equal("0.01000,0.15000", File.ReadAllLines(Path.Combine(run.OutputFolder, "Blank_1_1-UV_VIS_1-254nm.csv"))[1]);
                // A locale with a decimal comma writes the same trace file.
                run.Variables["LC_ALL"] = "de_DE.UTF-8";
                // Run copies Variables into the child's environment, so LC_ALL affects only this
                // exe run and not the test process. The same line must come out again with a dot
                // as the decimal mark.
                Assert.Equal(0, run.Run("-c", run.WriteSettings()));
                Assert.Equal("0.01000,0.15000", File.ReadAllLines(Path.Combine(run.OutputFolder, "Blank_1_1-UV_VIS_1-254nm.csv"))[1]);
                // Each checked entry is a prefixed name, a tab, then the value, covering a
                // sequence custom field, an injection custom field and the injection number.
                var tsv = File.ReadAllText(Path.Combine(run.OutputFolder, "Blank_1_1.tsv"));
                Assert.Contains("Sequence.Study\tStability 12M", tsv);
                Assert.Contains("Injection.Batch\tB-001", tsv);
                Assert.Contains("Injection.Number\t1", tsv);
                var info = JObject.Parse(File.ReadAllText(Path.Combine(run.OutputFolder, "Blank_1_1-meta-info.json")));
                // Two entries match the two csv trace files in the expected list.
                Assert.Equal(2, ((JArray)info["TraceFileInfoList"]).Count);
                // The Blank_1_1 injection carries no MS data in the example, so HasMsData is false
                // and no .raw file appears in the expected list.
                Assert.False((bool)info["InjectionInfo"]["HasMsData"]);
            }
        }

        [Fact]
        public void UriThatResolvesToNothingExits102()
        {
            using (var run = new ExeRun())
            {
                // The URI points at an injection key the example data isn't expected to hold. The
                // run must end with exit 102 and write nothing.
                var settings = run.WriteSettings(x => x["injection_uri"] = "chrom://localhost/ExampleProject/Sequence1.seq/9.smp");
                Assert.Equal(102, run.Run("-c", settings));
                Assert.Empty(run.OutputFiles());
            }
        }

        [Fact]
        public void MissingSettingsFileOrOutputFolderExits10()
        {
            using (var run = new ExeRun())
            {
                // A settings path that doesn't exist and a settings file whose output folder
                // doesn't exist both give exit 10, and the second is logged.
                Assert.Equal(10, run.Run("-c", Path.Combine(run.Folder, "missing.json")));
                var settings = run.WriteSettings(x => x["output_folder"] = Path.Combine(run.Folder, "missing"));
                Assert.Equal(10, run.Run("-c", settings));
                Assert.Contains("Output folder doesn't exist", run.Log);
            }
        }

        [Fact]
        public void BothArgumentsOrNeitherExits10()
        {
            using (var run = new ExeRun())
            {
                // Both -e and -c together, and then no arguments at all, are rejected with exit
                // 10. Each case leaves its own message in the shared log.
                Assert.Equal(10, run.Run("-e", run.Folder, "-c", run.WriteSettings()));
                Assert.Equal(10, run.Run());
                Assert.Contains("mutually excluded", run.Log);
                Assert.Contains("cannot be empty at the same time", run.Log);
                // Neither rejected run exports anything into the output folder.
                Assert.Empty(run.OutputFiles());
            }
        }
    }
}
