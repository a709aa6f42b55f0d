// Stand-in for the SDK's domain objects, read from a sequence file (JSON) in the data folder:
// { "name", "custom_fields": {NAME: VALUE}, "last_update": {"time", "user"},
//   "injections": {KEY: { "name", "number", "custom_fields", "last_update",
//     "signals": [{"device", "channel", "label", "points": [[X, Y], ...]}], "ms_raw": BASE64 }} }
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Thermo.Chromeleon.Sdk.Common;
using Thermo.Chromeleon.Sdk.Interfaces.Data;
using Thermo.Chromeleon.Sdk.Interfaces.Evaluation;
using Thermo.Chromeleon.Sdk.Interfaces.RawData;
using Thermo.Chromeleon.Sdk.Interfaces.RawData.Collections;
using Thermo.Chromeleon.Sdk.Interfaces.Types;
using Thermo.Chromeleon.Sdk.Interfaces.Types.Collections;

namespace Thermo.Chromeleon.Sdk.DomainObjects
{
    /// <summary>
    /// What a sequence and an injection both hold.
    /// </summary>
    public abstract class DataItem
    {
        [JsonProperty("name")]
        public string Name { get; private set; }

        [JsonProperty("custom_fields")]
        private Dictionary<string, string> customFields = new Dictionary<string, string>();

        public ICustomFieldCollection CustomFields => new CustomFieldCollection(customFields);

        [JsonProperty("last_update")]
        private LastUpdate lastUpdate = new LastUpdate();

        public ILastUpdate LastUpdate => lastUpdate;
    }

    public sealed class Sequence : DataItem, ISequence
    {
        [JsonProperty("injections")]
        internal Dictionary<string, Injection> Injections { get; private set; }

        internal static Sequence Load(string path)
        {
            return JsonConvert.DeserializeObject<Sequence>(File.ReadAllText(path));
        }
    }

    /// <summary>
    /// The injection number is reached only through formula evaluation.
    /// </summary>
    public sealed class Injection : DataItem, IInjection, ISupportFormulaEvaluation
    {
        [JsonProperty("number")]
        private int number;

        public Uri Url { get; internal set; }

        public object Parent { get; internal set; }

        [JsonProperty("signals")]
        private List<Signal> signals = new List<Signal>();

        public IEnumerable<ISignal> Signals => signals;

        [JsonProperty("ms_raw")]
        private string msRaw;

        public IList<IMsRawItem> MsRawItems => string.IsNullOrEmpty(msRaw) ? new List<IMsRawItem>() : new List<IMsRawItem> { new MsRawItem(msRaw) };

        public IEnumerable<object> Children => Signals.Cast<object>().Concat(MsRawItems);

        public object Evaluate(string formulaText, ParserLocalization localization)
        {
            switch (formulaText)
            {
                case "injection.name":
                    return Name;
                case "injection.number":
                    return number;
                default:
                    throw new ArgumentException("Unknown formula: " + formulaText);
            }
        }
    }

    public sealed class User : IUser
    {
        public User(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public sealed class LastUpdate : ILastUpdate
    {
        [JsonProperty("time")]
        public DateTime StartTime { get; private set; }

        [JsonProperty("user")]
        private string user;

        public IUser User => new User(user);
    }

    public sealed class Signal : ISignal, ISignalMetadata
    {
        [JsonProperty("device")]
        public string DetectorDevice { get; private set; }

        [JsonProperty("channel")]
        public string ChannelName { get; private set; }

        [JsonProperty("label")]
        public string Label { get; private set; } = string.Empty;

        [JsonProperty("points")]
        private double[][] points = new double[0][];

        public int DataPointCount => points.Length;

        public ISignalMetadata Metadata => this;

        public IDataPointList DataPoints => new DataPointList(points);
    }

    public sealed class DataPoint : IDataPoint
    {
        public DataPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    public sealed class DataPointList : IDataPointList
    {
        private readonly double[][] points;

        public DataPointList(double[][] points)
        {
            this.points = points;
        }

        public int Count => points.Length;

        public IDataPoint this[int index] => new DataPoint(points[index][0], points[index][1]);
    }

    public sealed class MsRawItem : IMsRawItem
    {
        private readonly string base64;

        public MsRawItem(string base64)
        {
            this.base64 = base64;
        }

        public void WriteBinaryDataTo(BinaryWriter writer)
        {
            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(base64);
            }
            catch (FormatException ex)
            {
                throw new DataException("MS raw data can't be read: " + ex.Message);
            }
            writer.Write(bytes);
        }
    }

    public sealed class CustomFieldDefinition : ICustomFieldDefinition
    {
        public CustomFieldDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// ToString gives the value.
    /// </summary>
    public sealed class CustomField : ICustomField
    {
        private readonly string value;

        public CustomField(string name, string value)
        {
            Definition = new CustomFieldDefinition(name);
            this.value = value;
        }

        public ICustomFieldDefinition Definition { get; }

        public override string ToString()
        {
            return value;
        }
    }

    public sealed class CustomFieldCollection : ICustomFieldCollection
    {
        private readonly Dictionary<string, string> fields;

        public CustomFieldCollection(Dictionary<string, string> fields)
        {
            this.fields = fields;
        }

        public IEnumerator<ICustomField> GetEnumerator()
        {
            return fields.Select(x => (ICustomField)new CustomField(x.Key, x.Value)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
