/*
 * Tests of where the exe takes logon credentials from: a keychain helper found through exec_path,
 * or the settings file when the helper's store is empty. SettingsWithKeychain fills the store
 * folder that the helper reads through KEYCHAIN_STORE. It also picks a settings username so that a
 * logon succeeds only when the expected source is used. Stored good credentials export four files,
 * an empty store falls back to the settings, and a wrong stored password ends with exit 101 and no
 * files.
 */
using System.IO;
using Xunit;

namespace ChromeleonDownloader.Tests
{
    public class CredentialTests
    {
        /// <summary>
        /// Points exec_path at the keychain helper stand-in, whose store holds what is given, and
        /// names in the settings file a user that the SDK stand-in doesn't know.
        /// </summary>
        private static string SettingsWithKeychain(ExeRun run, string username, string password)
        {
            // The store is a folder named JalvevoChromeleonCredentials under keychain, holding one
            // file per value.
            var store = Path.Combine(run.Folder, "keychain", "JalvevoChromeleonCredentials");
            Directory.CreateDirectory(store);
            // With a null username no files are written, which leaves the store empty for the
            // fallback case.
            if (username != null)
            {
                File.WriteAllText(Path.Combine(store, "username"), username + "\n");
                File.WriteAllText(Path.Combine(store, "password"), password + "\n");
            }
            run.Variables["KEYCHAIN_STORE"] = Path.Combine(run.Folder, "keychain");
            // ExampleFolder is stubs/example, so its parent is stubs and the helper folder is
            // stubs/keychain.
            var helperFolder = Path.Combine(Path.GetDirectoryName(ExeRun.ExampleFolder), "keychain");
            return run.WriteSettings(x =>
            {
                x["exec_path"] = helperFolder;
                // With nothing stored, the settings name analyst so the fallback can log on.
                // Otherwise they name nobody, so a successful run shows the stored user was used.
                x["user_credentials"]["username"] = username == null ? "analyst" : "nobody";
            });
        }

        [Fact]
        public void StoredCredentialsLogOn()
        {
            using (var run = new ExeRun())
            {
                Assert.Equal(0, run.Run("-c", SettingsWithKeychain(run, "labadmin", "admin-secret")));
                Assert.Contains("Using credentials retrieved by", run.Log);
                Assert.Equal(4, run.OutputFiles().Length);
            }
        }

        [Fact]
        public void NothingStoredFallsBackToSettings()
        {
            using (var run = new ExeRun())
            {
                Assert.Equal(0, run.Run("-c", SettingsWithKeychain(run, null, null)));
                Assert.Contains("No secret stored", run.Log);
                Assert.Contains("Using credentials from config", run.Log);
                Assert.Equal(4, run.OutputFiles().Length);
            }
        }

        [Fact]
        public void RefusedLogonExits101()
        {
            using (var run = new ExeRun())
            {
                // The stored user exists but the password doesn't match, so the logon is refused
                // with exit 101 and the refusal message reaches the log.
                Assert.Equal(101, run.Run("-c", SettingsWithKeychain(run, "labadmin", "wrong")));
                Assert.Contains("Wrong password", run.Log);
                Assert.Empty(run.OutputFiles());
            }
        }
    }
}
