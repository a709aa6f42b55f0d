// Stand-in for the SDK's interfaces: only the types and members that the downloader calls.
using System;
using System.Collections.Generic;
using System.IO;
using Thermo.Chromeleon.Sdk.Interfaces.Evaluation;
using Thermo.Chromeleon.Sdk.Interfaces.RawData;
using Thermo.Chromeleon.Sdk.Interfaces.RawData.Collections;
using Thermo.Chromeleon.Sdk.Interfaces.Types.Collections;

namespace Thermo.Chromeleon.Sdk.Interfaces.SdkCommon
{
    using Thermo.Chromeleon.Sdk.Interfaces.Data;

    public interface IItemFactory
    {
        bool TryGetItem(Uri uri, out IInjection item);
    }
}

namespace Thermo.Chromeleon.Sdk.Interfaces.Data
{
    public interface IUser
    {
        string Name { get; }
    }

    public interface ILastUpdate
    {
        DateTime StartTime { get; }
        IUser User { get; }
    }

    public interface ISequence
    {
        string Name { get; }
        ICustomFieldCollection CustomFields { get; }
        ILastUpdate LastUpdate { get; }
    }

    public interface IInjection
    {
        Uri Url { get; }
        object Parent { get; }
        IEnumerable<object> Children { get; }
        IEnumerable<ISignal> Signals { get; }
        IList<IMsRawItem> MsRawItems { get; }
        ICustomFieldCollection CustomFields { get; }
        ILastUpdate LastUpdate { get; }
    }

    public interface ISignal
    {
        ISignalMetadata Metadata { get; }
        IDataPointList DataPoints { get; }
    }

    public interface IMsRawItem
    {
        void WriteBinaryDataTo(BinaryWriter writer);
    }
}

namespace Thermo.Chromeleon.Sdk.Interfaces.Evaluation
{
    public enum ParserLocalization
    {
        Invariant
    }

    public interface ISupportFormulaEvaluation
    {
        object Evaluate(string formulaText, ParserLocalization localization);
    }
}

namespace Thermo.Chromeleon.Sdk.Interfaces.RawData
{
    public interface ISignalMetadata
    {
        string DetectorDevice { get; }
        string Label { get; }
        string ChannelName { get; }
        int DataPointCount { get; }
    }

    public interface IAxis
    {
        double Min { get; }
        double Max { get; }
        string Quantity { get; }
        string Unit { get; }
    }
}

namespace Thermo.Chromeleon.Sdk.Interfaces.RawData.Collections
{
    public interface IDataPoint
    {
        double X { get; }
        double Y { get; }
    }

    public interface IDataPointList
    {
        int Count { get; }
        IDataPoint this[int index] { get; }
    }
}

namespace Thermo.Chromeleon.Sdk.Interfaces.Types
{
    public interface IStringValue
    {
    }

    public interface INumericValue
    {
    }

    public interface ICustomFieldDefinition
    {
        string Name { get; }
    }

    public interface ICustomField
    {
        ICustomFieldDefinition Definition { get; }
    }
}

namespace Thermo.Chromeleon.Sdk.Interfaces.Types.Collections
{
    using Thermo.Chromeleon.Sdk.Interfaces.Types;

    public interface ICustomFieldCollection : IEnumerable<ICustomField>
    {
    }
}
