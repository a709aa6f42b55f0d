// Stand-in for the SDK's entry points. The data system behind them can't be had here, so
// injections and users are read from the data folder that SDK_DATA_FOLDER names.
using System;
using System.IO;
using Thermo.Chromeleon.Sdk.DomainObjects;
using Thermo.Chromeleon.Sdk.Interfaces.Data;
using Thermo.Chromeleon.Sdk.Interfaces.SdkCommon;
using Thermo.Chromeleon.Sdk.Interfaces.UserManagement;

namespace Thermo.Chromeleon.Sdk.Common
{
    public static class CmSdk
    {
        private const string DataFolderVariable = "SDK_DATA_FOLDER";

        public static Logon Logon { get; } = new Logon();

        internal static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable(DataFolderVariable);
                if (string.IsNullOrEmpty(folder))
                {
                    throw new InvalidOperationException(DataFolderVariable + " is not set");
                }
                return folder;
            }
        }

        public static IItemFactory GetItemFactory()
        {
            return new ItemFactory();
        }
    }

    /// <summary>
    /// Dispose logs off.
    /// </summary>
    public sealed class CmSdkScope : IDisposable
    {
        public void Dispose()
        {
            CmSdk.Logon.LogOff();
        }
    }

    public class DataException : Exception
    {
        public DataException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// chrom://HOST/PATH: the folders of PATH lead to a sequence file under the data folder, and
    /// its last part names the injection in that file. HOST is not read.
    /// </summary>
    internal sealed class ItemFactory : IItemFactory
    {
        public bool TryGetItem(Uri uri, out IInjection item)
        {
            item = null;
            var path = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
            var sequenceFile = Path.Combine(CmSdk.DataFolder, Path.GetDirectoryName(path));
            if (!File.Exists(sequenceFile))
            {
                return false;
            }

            var sequence = Sequence.Load(sequenceFile);
            Injection injection;
            if (sequence.Injections == null || !sequence.Injections.TryGetValue(Path.GetFileName(path), out injection))
            {
                return false;
            }

            injection.Url = uri;
            injection.Parent = sequence;
            item = injection;
            return true;
        }
    }
}
