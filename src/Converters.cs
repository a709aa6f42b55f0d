using Thermo.Chromeleon.Sdk.Interfaces.RawData;

namespace ChromeleonDownloader
{
    class Converters
    {
        //// Factory methods are needed since we cannot create objects directly from remotable classes

        public static Axis FromThermoTimeAxis(IAxis axis)
        {
            // Copies the remote values into a local Axis; an unexpected unit string throws here.
            return new Axis(
                axis.Min,
                axis.Max,
                axis.Quantity,
                axis.Unit);
        }

        public static Trace FromThermoSignalMetaData(ISignalMetadata metaData)
        {
            // Copies only the metadata, including the point count, not the signal values
            // themselves.
            return new Trace(
                metaData.DetectorDevice,
                metaData.Label,
                metaData.ChannelName,
                metaData.DataPointCount);
        }
    }
}
