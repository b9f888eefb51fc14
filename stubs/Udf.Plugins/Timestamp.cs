// Stand-in for the UDF core driver's plug-in framework: device timestamps and the time synchronization settings of a device.
using System;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    public enum Certainty
    {
        Good,
        Bad
    }

    public class Quality
    {
        public Quality(Certainty certainty)
        {
            Certainty = certainty;
        }

        public Certainty Certainty { get; }
    }

    /// <summary>
    /// A date and time read from a device. Parts that make no valid date give a default Value of Bad quality.
    /// </summary>
    public class Timestamp
    {
        public Timestamp(TimesyncInfo timesyncInfo, int year, int month, int day, int hour, int minute, int second, int millisecond)
        {
            try
            {
                Value = new DateTime(year, month, day, hour, minute, second, millisecond);
                Quality = new Quality(Certainty.Good);
            }
            catch (ArgumentOutOfRangeException)
            {
                Quality = new Quality(Certainty.Bad);
            }
        }

        public DateTime Value { get; }

        public Quality Quality { get; }
    }

    /// <summary>
    /// How a device keeps its clock: in the local time of TimeZoneInfo, or in UTC.
    /// </summary>
    public class TimesyncInfo
    {
        public enum LocalOrUtc
        {
            Local,
            Utc,
            UpdateTimezone
        }

        public TimesyncInfo(LocalOrUtc method, TimeZoneInfo timeZoneInfo)
        {
            Method = method;
            TimeZoneInfo = timeZoneInfo;
        }

        public LocalOrUtc Method { get; }

        public TimeZoneInfo TimeZoneInfo { get; }

        /// <summary>
        /// The time to set the device's clock to now.
        /// </summary>
        public DateTime? GetValueForDeviceClock()
        {
            var utcNow = DateTime.UtcNow;
            return Method == LocalOrUtc.Local ? TimeZoneInfo.ConvertTimeFromUtc(utcNow, TimeZoneInfo) : utcNow;
        }
    }
}
