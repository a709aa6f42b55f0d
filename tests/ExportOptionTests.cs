/*
 * Tests of two settings that change what a run exports. Export type msdata writes the injection's
 * MS raw bytes to a .raw file, and injection_custom_fields decides whether anything is exported at
 * all. The raw file is checked byte for byte against the base64 ms_raw in the example sequence
 * file, and against the path that meta-info gives for it.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ChromeleonDownloader.Tests
{
    public class ExportOptionTests
    {
        [Fact]
        public void MsDataExportWritesRawBytes()
        {
            using (var run = new ExeRun())
            {
                var settings = run.WriteSettings(x =>
                {
                    x["injection_uri"] = "chrom://localhost/ExampleProject/Sequence1.seq/2.smp";
                    x["export_type"] = "msdata";
                });
                Assert.Equal(0, run.Run("-c", settings));
                var raw = Path.Combine(run.OutputFolder, "Sample_A_2.raw");
                var sequence = JObject.Parse(File.ReadAllText(Path.Combine(ExeRun.ExampleFolder, "data", "ExampleProject", "Sequence1.seq")));
                Assert.Equal(Convert.FromBase64String((string)sequence["injections"]["2.smp"]["ms_raw"]), File.ReadAllBytes(raw));
                Assert.Contains(raw, run.Output);
                var info = JObject.Parse(File.ReadAllText(Path.Combine(run.OutputFolder, "Sample_A_2-meta-info.json")));
                Assert.Equal(raw, (string)info["RawFileInfo"]["Filename"]);
                Assert.True((bool)info["InjectionInfo"]["HasMsData"]);

                // The second run keeps the example settings' export type, and no .raw file comes
                // back, so raw bytes are exported only with msdata.
                File.Delete(raw);
                Assert.Equal(0, run.Run("-c", run.WriteSettings(x => x["injection_uri"] = "chrom://localhost/ExampleProject/Sequence1.seq/2.smp")));
                Assert.DoesNotContain("Sample_A_2.raw", run.OutputFiles());
            }
        }

        [Fact]
        public void CustomFieldFilterRunsOrSkipsExport()
        {
            using (var run = new ExeRun())
            {
                // A filter naming only a field the injection lacks still exits 0, but exports no
                // files and prints nothing.
                Assert.Equal(0, run.Run("-c", run.WriteSettings(x => x["injection_custom_fields"] = new JArray("Missing"))));
                Assert.Empty(run.OutputFiles());
                Assert.Equal(string.Empty, run.Output);

                // Adding Batch, a field the injection has, is enough for the export to run and
                // write all four files.
                Assert.Equal(0, run.Run("-c", run.WriteSettings(x => x["injection_custom_fields"] = new JArray("Missing", "Batch"))));
                Assert.Equal(4, run.OutputFiles().Length);
            }
        }
    }
}
