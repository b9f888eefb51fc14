/*
 * Serves the "Time", "LastAlarm" and "LastWarning" tags by reading a block of Modbus registers and
 * turning a packed date word and time word into a text timestamp. Utilities.GetTimestamp does the
 * unpacking. The result is shifted to local time whenever the device's time sync method is not
 * Local. The "Time" register address is shared with TagProcessorClock, so reads here match what
 * that class writes.
 */
using System;
using System.Collections.Generic;
using MELSALIO.DataAcquisition.Udf.Plugins;
using System.Diagnostics.CodeAnalysis;

namespace MELSALIO.DataAcquisition.DeviceDrivers.AltivarProcess
{
    /// <summary>
    /// Handles tags for the date and time in the device and reading time from the device
    /// </summary>
    internal sealed class TagProcessorDateTime : TagProcessor
    {
        /// <summary>
        /// Each tag's register address. "Time" uses the clock address so it reads the same
        /// registers that SynchronizeClock writes.
        /// </summary>
        private static readonly Dictionary<string, int> AltivarTags = new Dictionary<string, int>()
        {
            { "Time", TagProcessorClock.DeviceClockAddress },
            { "LastWarning", 12891 },
            { "LastAlarm", 7300 },
        };

        public TagProcessorDateTime(string tag) : base(tag)
        {
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0" , Justification ="device is guaranteed to be provided by contract")]
        public override ResultFromPlugin ReadValue(IDevice device)
        {
            var address = 0;
            if(AltivarTags.ContainsKey(Tag))
                address = AltivarTags[Tag];
            // Eleven registers are read for every tag, so the alarm case can reach its time word
            // at offset 10.
            var result = device.Send(new RequestFromPluginModbusRead((ushort)address, 11));
            if (!result.IsOkay)
            {
                return new ResultFromPluginJustStatus(result.Status);
            }

            var resultAsRegisters = result as ResultToPluginRegisters;
            var value = resultAsRegisters?.Value;
            Timestamp timestamp;
            // Check for AlarmCreationTime tags
            if (Tag.EndsWith("Alarm", StringComparison.Ordinal))
            {
                // Tags ending in "Alarm" keep their time word ten registers after the date word.
                // Other tags keep it right after.
                timestamp = Utilities.GetTimestamp(device.GetTimesyncInfo(), value[0], value[10]);
            }
            else
            {
                timestamp = Utilities.GetTimestamp(device.GetTimesyncInfo(), value[0], value[1]);
            }

            if (Utilities.IsTimestampBad(timestamp))
            {
                // An unreadable timestamp yields an empty string rather than an error status.
                return new ResultFromPluginString("");
            }
            var dateTime = timestamp.Value;
            var timeSyncInfo = device.GetTimesyncInfo();
            if (timeSyncInfo.Method != TimesyncInfo.LocalOrUtc.Local)
            {
                // Here the device time is treated as UTC and moved into the configured zone.
                convertToLocalTime(timeSyncInfo, ref dateTime);
            }
            return new ResultFromPluginString(CompletionStatus.Okay, dateTime.ToString("g"));
        }

        public static void convertToLocalTime(TimesyncInfo timesyncInfo, ref DateTime dateTime)
        {
            var timeZone = timesyncInfo.TimeZoneInfo;
            // UpdateTimezone uses the offset for that instant, which includes daylight saving;
            // otherwise the standard base offset is added. For example, a base offset of +1h turns
            // 10:00 into 11:00.
            if (timesyncInfo.Method == TimesyncInfo.LocalOrUtc.UpdateTimezone)
                dateTime = DateTime.SpecifyKind(dateTime + timeZone.GetUtcOffset(dateTime), DateTimeKind.Local);
            else
                dateTime = DateTime.SpecifyKind(dateTime + timeZone.BaseUtcOffset, DateTimeKind.Local);
        }
    }
}
