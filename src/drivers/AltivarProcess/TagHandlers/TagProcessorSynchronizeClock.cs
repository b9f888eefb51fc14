/*
 * Writes the time supplied by the core's time sync setting into the device clock registers, as two
 * packed words. They use the same bit layout that Utilities.GetTimestamp reads back, and seconds
 * are not written. When no device clock value is available, MainDataTypeMismatch is returned.
 */
using MELSALIO.DataAcquisition.Udf.Plugins;
using System.Diagnostics.CodeAnalysis;

namespace MELSALIO.DataAcquisition.DeviceDrivers.AltivarProcess
{
    public class TagProcessorClock : TagProcessor
    {
        public const int DeviceClockAddress = 7391;

        public TagProcessorClock(string tag) : base(tag)
        {
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public override ResultFromPlugin SynchronizeClock(IDevice device, string timeZoneId, bool inLocalTime, bool withDst, bool doNotExecute, string user, string password)
        {
            var deviceClock = device.GetTimesyncInfo().GetValueForDeviceClock();
            if (deviceClock != null)
            {
                var utcTime = deviceClock.Value;
                short[] values = new short[2];
                // Day takes bits 0 to 4, month bits 5 to 8 and two-digit year bits 9 and up. The
                // second word holds the hour in the high byte and the minute in the low byte, so
                // 13:45 gives (13 << 8) + 45 = 3373.
                values[0] = (short)((utcTime.Year % 100 << 9) + (utcTime.Month << 5) + utcTime.Day);
                values[1] = (short)((utcTime.Hour << 8) + utcTime.Minute);
                var result = device.Send(new RequestFromPluginModbusWrite(ModbusPrimaryDataType.HoldingRegister, (ushort)DeviceClockAddress, values));

	            // The write's own status is passed back unchanged.
	            return new ResultFromPluginJustStatus(result.Status);
            }
            else
                return new ResultFromPluginJustStatus(CompletionStatus.MainDataTypeMismatch);
        }

    }

}
