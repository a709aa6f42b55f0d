/*
 * Holds a fixed description of one trace (detector device, label, channel name and point count),
 * set once by the constructor, with value equality over all four fields.
 */
using System;
namespace ChromeleonDownloader
{
    class Trace
    {
        public string DetectorDevice { get; private set; }
        public string Label { get; private set; }
        public string ChannelName { get; private set; }
        public int PointCount { get; private set; }

        public Trace(string detectorDevice, string label, string channelName, int pointCount)
        {
            this.DetectorDevice = detectorDevice;
            this.Label = label;
            this.ChannelName = channelName;
            this.PointCount = pointCount;
        }
        /// <summary>
        /// Hashing only ChannelName stays consistent with Equals, since equal traces share a
        /// channel name. Traces on one channel with different labels or point counts share a hash
        /// but still compare unequal.
        /// </summary>
        public override int GetHashCode()
        {
            return ChannelName.GetHashCode();
        }
        public override bool Equals(Object o)
        {
            if (o == null)
            {
                return false;
            }
            Trace traceToCompare = o as Trace;
            if (traceToCompare == null)
            {
                return false;
            }

            // The == operator is not overloaded for Trace, so this is a reference check that
            // short-cuts comparing an object with itself.
            if (this == traceToCompare)
            {
                return true;
            }

            return DetectorDevice == traceToCompare.DetectorDevice
                && Label == traceToCompare.Label
                && ChannelName == traceToCompare.ChannelName
                && PointCount == traceToCompare.PointCount;
        }

        public override string ToString()
        {
            return string.Format("ChannelName: {0}, Label {1}, Device: {2}, Points: {3}", ChannelName, Label, DetectorDevice, PointCount);
        }
    }
}
