/*
 * Exercises the Altivar Process plug-in the way the core driver does: the factory makes device 1,
 * each test builds a StandInDrive around it, fills holding registers and native values, then asks
 * the device for a tag processor and checks the result. Helpers pack dates and times into
 * registers. DriveFailingOneBlock wraps a drive to fail one block of a request set. The expected
 * strings assume invariant culture, which the constructor sets before each test.
 */
using System;
using System.Globalization;
using System.Linq;
using MELSALIO.DataAcquisition.DeviceDrivers.AltivarProcess;
using MELSALIO.DataAcquisition.Udf.Plugins;
using Xunit;

namespace MELSALIO.DataAcquisition.DeviceDrivers.AltivarProcess.Tests
{
    /// <summary>
    /// Each job of the driver as the core driver joins it: factory, device, tag processor, on a stand-in drive.
    /// </summary>
    public class DriverTests
    {
        /// <summary>
        /// A fixed UTC+2 zone with no daylight saving, so the expected times do not depend on the
        /// season or the host's zones.
        /// </summary>
        private static readonly TimeZoneInfo PlusTwo = TimeZoneInfo.CreateCustomTimeZone("Plus two", TimeSpan.FromHours(2), "Plus two", "Plus two");

        public DriverTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test and makes
            // "g" format as "MM/dd/yyyy HH:mm", the shape of the expected strings.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// A drive that answers all but the third block of a request set.
        /// </summary>
        private class DriveFailingOneBlock : IDevice
        {
            private readonly StandInDrive _drive;

            public DriveFailingOneBlock(StandInDrive drive)
            {
                _drive = drive;
            }

            public Device Device => _drive.Device;

            public TimesyncInfo GetTimesyncInfo() => _drive.GetTimesyncInfo();

            public ResultToPlugin Send(RequestFromPlugin request) => _drive.Send(request);

            /// <summary>
            /// Only the set form fails: the request at index 2 answers NoResponse and the others go
            /// to the wrapped drive in order, while single requests pass straight through.
            /// </summary>
            public ResultSetToPlugin Send(RequestSetFromPlugin requestSet) =>
                new ResultSetToPlugin(requestSet.Requests.Select((r, i) => i == 2 ? new ResultToPlugin(CompletionStatus.NoResponse) : _drive.Send(r)).ToArray());
        }

        private static StandInDrive NewDrive(TimesyncInfo.LocalOrUtc method, TimeZoneInfo zone)
        {
            // InitializeBatch is called before any tag processor is requested, in the same order
            // the host uses.
            var device = new FactoryAltivarProcess().GetNewDeviceObject(1);
            device.InitializeBatch();
            return new StandInDrive(device) { TimesyncInfo = new TimesyncInfo(method, zone) };
        }

        private static void SetRegisters(StandInDrive drive, ushort address, params short[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                drive.Registers[(ushort)(address + i)] = values[i];
            }
        }

        /// <summary>
        /// Packs years from 2000 in the top bits, the month in the next four and the day in the low
        /// five: Date(2026, 12, 10) is 26 &lt;&lt; 9 + 12 &lt;&lt; 5 + 10 = 13312 + 384 + 10 =
        /// 13706.
        /// </summary>
        private static short Date(int year, int month, int day) => (short)((year - 2000 << 9) + (month << 5) + day);

        /// <summary>
        /// Hour in the high byte, minute in the low byte: Time(14, 30) is 3584 + 30 = 3614.
        /// </summary>
        private static short Time(int hour, int minute) => (short)((hour << 8) + minute);

        private static ResultFromPlugin Read(StandInDrive drive, string tag) => drive.Device.GetTagProcessor(tag).ReadValue(drive);

        private static string ReadText(StandInDrive drive, string tag)
        {
            var result = Assert.IsType<ResultFromPluginString>(Read(drive, tag));
            Assert.Equal(CompletionStatus.Okay, result.Status);
            return result.Value;
        }

        private static LogRecordEvent[] Poll(StandInDrive drive)
        {
            var result = Assert.IsType<ResultFromPluginLogPoll>(drive.Device.GetTagProcessor("Event Log").PollLog(drive, 100, true));
            return result.Records.Cast<LogRecordEvent>().ToArray();
        }

        [Fact]
        public void DeviceGivesProcessorsForSupportedTagsOnly()
        {
            var device = new FactoryAltivarProcess().GetNewDeviceObject(1);
            foreach (var tag in new[] { "Time", "LastAlarm", "LastWarning", "Clock", "Revision", "Commercial Ref", "S64-M1K-21-87 Load", "Event Log" })
            {
                Assert.NotNull(device.GetTagProcessor(tag));
            }
            Assert.Null(device.GetTagProcessor("Speed"));
        }

        [Fact]
        public void DatesAreReadAndShownInLocalTime()
        {
            var drive = NewDrive(TimesyncInfo.LocalOrUtc.Utc, PlusTwo);
            SetRegisters(drive, 7391, Date(2026, 12, 10), Time(14, 30));
            // The date sits at 7300 and its time ten registers later at 7310; the zeros only fill
            // the gap.
            SetRegisters(drive, 7300, Date(2026, 12, 9), 0, 0, 0, 0, 0, 0, 0, 0, 0, Time(8, 15));
            SetRegisters(drive, 12891, Date(2026, 11, 30), Time(23, 5));

            // The drive keeps UTC and the zone is UTC+2, so 14:30 reads as 16:30 and 23:05 on 30
            // November rolls over to 01:05 on 1 December.
            Assert.Equal("12/10/2026 16:30", ReadText(drive, "Time"));
            Assert.Equal("12/09/2026 10:15", ReadText(drive, "LastAlarm"));
            Assert.Equal("12/01/2026 01:05", ReadText(drive, "LastWarning"));
        }

        [Fact]
        public void DatesFollowTheTimesyncMethodAndInvalidDatesAreEmpty()
        {
            var paris = TimeZoneInfo.FindSystemTimeZoneById("Europe/Paris");
            // Paris in July: Local shows the registers as they are, Utc is expected one hour later
            // and UpdateTimezone two hours later, matching the base offset and the summer offset.
            foreach (var (method, expected) in new[] { (TimesyncInfo.LocalOrUtc.Local, "07/01/2026 12:00"), (TimesyncInfo.LocalOrUtc.Utc, "07/01/2026 13:00"), (TimesyncInfo.LocalOrUtc.UpdateTimezone, "07/01/2026 14:00") })
            {
                var drive = NewDrive(method, paris);
                SetRegisters(drive, 7391, Date(2026, 7, 1), Time(12, 0));
                Assert.Equal(expected, ReadText(drive, "Time"));
            }

            var invalid = NewDrive(TimesyncInfo.LocalOrUtc.Local, TimeZoneInfo.Utc);
            // Month 0 makes no valid date, and the tag is expected to read Okay with an empty
            // string.
            SetRegisters(invalid, 7391, Date(2026, 0, 10), Time(12, 0));
            Assert.Equal("", ReadText(invalid, "Time"));
        }

        [Fact]
        public void RevisionIsTheFirmwareVersion()
        {
            var drive = NewDrive(TimesyncInfo.LocalOrUtc.Local, TimeZoneInfo.Utc);
            SetRegisters(drive, 3303, 0x1821);
            Assert.Equal("V1.8IE21", ReadText(drive, "Revision"));
        }

        [Fact]
        public void CommercialRefIsTheReferenceText()
        {
            var drive = NewDrive(TimesyncInfo.LocalOrUtc.Local, TimeZoneInfo.Utc);
            SetRegisters(drive, 3320, 0x4154, 0x5636, 0x3330, 0x4431, 0x314E, 0x3400);
            SetRegisters(drive, 3337, 0x5A5A);
            // Each register holds two characters, high byte first, so 0x4154 gives "AT"; the zero
            // low byte of 3325 and the 22 zero bytes of the unset registers 3326 to 3336 make the
            // 23 spaces, and 3337 gives "ZZ", 36 characters in all.
            Assert.Equal("ATV630D11N4" + new string(' ', 23) + "ZZ", ReadText(drive, "Commercial Ref"));
        }

        [Fact]
        public void UnsetRevisionAndCommercialRefAreInvalid()
        {
            var drive = NewDrive(TimesyncInfo.LocalOrUtc.Local, TimeZoneInfo.Utc);
            // Register 3303 is set to all ones, while the reference registers stay unset and read
            // 0.
            SetRegisters(drive, 3303, unchecked((short)0xFFFF));
            Assert.Equal(CompletionStatus.InvalidDataFormatOfTag, Read(drive, "Revision").Status);
            Assert.Equal(CompletionStatus.InvalidDataFormatOfTag, Read(drive, "Commercial Ref").Status);
        }

        [Fact]
        public void EnergyCounterIsBuiltFromItsFourRegisters()
        {
            var drive = NewDrive(TimesyncInfo.LocalOrUtc.Local, TimeZoneInfo.Utc);
            SetRegisters(drive, 10602, 1, 2, 3, 4);
            // The four registers are taken lowest first as groups of a thousand: 1 + 2 * 1000 + 3
            // * 1000000 + 4 * 1000000000 = 4003002001.
            Assert.Equal(4003002001d, Assert.IsType<ResultFromPluginDouble>(Read(drive, "S64-M1K-21-87 Motor")).Value);
        }

        [Fact]
        public void ClockSetsTheDriveClockThatTimeReadsBack()
        {
            var drive = NewDrive(TimesyncInfo.LocalOrUtc.Utc, PlusTwo);
            // The time is taken before and after the call, so the check still passes when a minute
            // ends during the synchronization.
            var before = (DateTime.UtcNow + TimeSpan.FromHours(2)).ToString("g");
            var result = drive.Device.GetTagProcessor("Clock").SynchronizeClock(drive, PlusTwo.Id, false, false, false, null, null);
            var after = (DateTime.UtcNow + TimeSpan.FromHours(2)).ToString("g");

            Assert.Equal(CompletionStatus.Okay, result.Status);
            Assert.Contains(ReadText(drive, "Time"), new[] { before, after });
        }

        [Fact]
        public void EventLogPollsTheNewFaultsAndTheLastWarning()
        {
            var drive = NewDrive(TimesyncInfo.LocalOrUtc.Local, TimeZoneInfo.Utc);
            // Register 7121 holds 16 and register 7201 holds 42; their dates and times are at
            // 7300/7310 and 7301/7311, and the record with code 5 and its date and time are at
            // 12890 to 12892.
            SetRegisters(drive, 7121, 16);
            SetRegisters(drive, 7201, 42);
            SetRegisters(drive, 7300, Date(2026, 12, 9), Date(2026, 11, 30));
            SetRegisters(drive, 7310, Time(8, 15), Time(23, 5));
            SetRegisters(drive, 12890, 5, Date(2026, 12, 10), Time(9, 0));
            drive.NativeValues["177209644"] = 2; // the second fault handle's text is missing
            drive.NativeValues["177209645"] = 1;
            drive.NativeValues["177209345"] = "H:4101;16;Drive overheating";
            drive.NativeValues["177209887"] = "H:4201;1005;Drive thermal state reached";
            var eventLog = drive.Device.GetTagProcessor("Event Log");

            Assert.Equal(CompletionStatus.Okay, eventLog.InitializeLogConfiguration(drive).Status);
            var records = Poll(drive);
            // Records are expected newest first: the 10 December record, then 42 from 30 November,
            // then 16 from 9 December; 42 has no text, so its cause is expected as
            // "unknown(0x2A)", 0x2A being 42.
            Assert.Equal(new[] { "1005", "42", "16" }, records.Select(r => r.EventCode));
            Assert.Equal(new[] { "H:4201", "unknown(0x2A)", "H:4101" }, records.Select(r => r.Cause));
            Assert.Equal(new[] { "H:177209887", "H:177209643", "H:177209345" }, records.Select(r => r.Effect));
            Assert.Equal(new DateTime(2026, 12, 9, 8, 15, 0), records[2].Timestamp.Value);

            // Storing the last record's cookie, as the host does, is expected to leave the next
            // poll empty.
            drive.Cookies[0] = records[^1].Cookie;
            Assert.Empty(Poll(drive));
            // One failed block in the request set is expected to fail the whole poll with
            // NoResponse.
            Assert.Equal(CompletionStatus.NoResponse, eventLog.PollLog(new DriveFailingOneBlock(drive), 100, true).Status);
        }

        [Fact]
        public void DriveThatDoesNotAnswerGivesItsStatus()
        {
            var drive = NewDrive(TimesyncInfo.LocalOrUtc.Local, TimeZoneInfo.Utc);
            // Every request to the drive now answers NoResponse, and each job is expected to pass
            // that status on.
            drive.NotAnswering = true;
            foreach (var tag in new[] { "Time", "Revision", "Commercial Ref", "S64-M1K-21-87 Drive" })
            {
                Assert.Equal(CompletionStatus.NoResponse, Read(drive, tag).Status);
            }
            Assert.Equal(CompletionStatus.NoResponse, drive.Device.GetTagProcessor("Clock").SynchronizeClock(drive, "UTC", true, false, false, null, null).Status);
            Assert.Equal(CompletionStatus.NoResponse, drive.Device.GetTagProcessor("Event Log").PollLog(drive, 100, true).Status);
        }
    }
}
