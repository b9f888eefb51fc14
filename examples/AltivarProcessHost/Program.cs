// Does the UDF core driver's part for one stand-in Altivar Process drive: AltivarProcessHost DRIVE-FILE TAG...
using System;
using System.Globalization;
using System.Linq;
using MELSALIO.DataAcquisition.DeviceDrivers.AltivarProcess;
using MELSALIO.DataAcquisition.Udf.Plugins;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: AltivarProcessHost DRIVE-FILE TAG...");
    return 2;
}

var factory = new FactoryAltivarProcess();
// This host speaks only framework version 2; a plug-in built for any other version is refused with
// exit code 1 before a device is made.
if (factory.FrameworkVersion != 2)
{
    Console.Error.WriteLine("The plug-in needs framework version " + factory.FrameworkVersion + "; this host has version 2.");
    return 1;
}

var device = factory.GetNewDeviceObject(1);
var drive = StandInDrive.Load(args[0], device);
// Called once, after the drive is loaded and before any tag processor is requested, as the tests
// also do.
device.InitializeBatch();
foreach (var tag in args.Skip(1))
{
    var tagProcessor = device.GetTagProcessor(tag);
    if (tagProcessor == null)
    {
        Console.WriteLine(tag + ": the name is not in the supported tags list");
        continue;
    }
    switch (tag)
    {
        case "Clock":
            var timesyncInfo = drive.GetTimesyncInfo();
            // Local sets inLocalTime and UpdateTimezone sets withDst. doNotExecute is false, so
            // the drive clock is set.
            var synchronized = tagProcessor.SynchronizeClock(drive, timesyncInfo.TimeZoneInfo.Id, timesyncInfo.Method == TimesyncInfo.LocalOrUtc.Local,
                timesyncInfo.Method == TimesyncInfo.LocalOrUtc.UpdateTimezone, false, null, null);
            Console.WriteLine(tag + ": " + synchronized.Status);
            break;
        case "Event Log":
            tagProcessor.InitializeLogConfiguration(drive);
            var poll = tagProcessor.PollLog(drive, 100, true);
            // A poll that is not a ResultFromPluginLogPoll gives no records and prints only its
            // status. The cast throws if a record is not a LogRecordEvent.
            var records = (poll as ResultFromPluginLogPoll)?.Records.Cast<LogRecordEvent>().ToArray() ?? Array.Empty<LogRecordEvent>();
            Console.WriteLine(tag + ": " + poll.Status + ", " + records.Length + " new records");
            foreach (var record in records)
            {
                Console.WriteLine("  " + record.Timestamp.Value.ToString("g", CultureInfo.CurrentCulture) + "  " + record.EventCode + "  " + record.Cause + "  " + record.Effect + "  " + record.EffectValue);
            }
            // An empty poll leaves the stored cookie as it was.
            if (records.Length > 0)
            {
                // The core driver stores the last record's cookie once it has saved the records.
                drive.Cookies[0] = records[^1].Cookie;
            }
            break;
        default:
            var result = tagProcessor.ReadValue(drive);
            // Any other result, such as a bare status, prints an empty value.
            var value = result switch
            {
                ResultFromPluginString text => text.Value,
                ResultFromPluginDouble number => number.Value.ToString(CultureInfo.CurrentCulture),
                _ => "",
            };
            Console.WriteLine(tag + ": " + result.Status + " " + value);
            break;
    }
}
return 0;
