// Stand-in for an Altivar Process drive as the UDF core driver reaches it: not the device rebuilt, only its holding
// registers, its translator's native values and the log cookies that the core driver stored, loaded from a text file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// The core driver's channel to one stand-in drive.
    /// </summary>
    public class StandInDrive : IDevice
    {
        public StandInDrive(Device device)
        {
            Device = device;
        }

        public Device Device { get; }

        /// <summary>
        /// Holding registers by address; a register never set reads 0.
        /// </summary>
        public Dictionary<ushort, short> Registers { get; } = new Dictionary<ushort, short>();

        /// <summary>
        /// The translator's native values by address: an int or a string.
        /// </summary>
        public Dictionary<string, object> NativeValues { get; } = new Dictionary<string, object>();

        /// <summary>
        /// The cookies that the core driver stored, by log address.
        /// </summary>
        public Dictionary<int, ulong> Cookies { get; } = new Dictionary<int, ulong>();

        public TimesyncInfo TimesyncInfo { get; set; } = new TimesyncInfo(TimesyncInfo.LocalOrUtc.Local, TimeZoneInfo.Utc);

        /// <summary>
        /// When set, the drive does not answer: every request fails.
        /// </summary>
        public bool NotAnswering { get; set; }

        /// <summary>
        /// Loads a drive from a text file, one entry a line, '#' starting a comment:
        /// "timesync METHOD [ZONE]", "register ADDRESS VALUE...", "native ADDRESS VALUE" and "cookie LOG COOKIE".
        /// </summary>
        public static StandInDrive Load(string path, Device device)
        {
            var drive = new StandInDrive(device);
            foreach (var line in File.ReadLines(path).Select(l => l.Split('#')[0].Trim()).Where(l => l.Length > 0))
            {
                var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                switch (parts[0])
                {
                    case "timesync":
                        var zone = parts.Length > 2 ? TimeZoneInfo.FindSystemTimeZoneById(parts[2]) : TimeZoneInfo.Utc;
                        drive.TimesyncInfo = new TimesyncInfo(Enum.Parse<TimesyncInfo.LocalOrUtc>(parts[1]), zone);
                        break;
                    case "register":
                        var address = ushort.Parse(parts[1], CultureInfo.InvariantCulture);
                        for (int i = 2; i < parts.Length; i++)
                        {
                            var value = parts[i].StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                                ? Convert.ToInt32(parts[i].Substring(2), 16)
                                : int.Parse(parts[i], CultureInfo.InvariantCulture);
                            drive.Registers[(ushort)(address + i - 2)] = unchecked((short)value);
                        }
                        break;
                    case "native":
                        var text = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries)[2];
                        drive.NativeValues[parts[1]] = int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number : text;
                        break;
                    case "cookie":
                        drive.Cookies[int.Parse(parts[1], CultureInfo.InvariantCulture)] = ulong.Parse(parts[2], CultureInfo.InvariantCulture);
                        break;
                    default:
                        throw new FormatException("Unknown entry in " + path + ": " + line);
                }
            }
            return drive;
        }

        public TimesyncInfo GetTimesyncInfo()
        {
            return TimesyncInfo;
        }

        public ResultToPlugin Send(RequestFromPlugin request)
        {
            if (NotAnswering)
            {
                return new ResultToPlugin(CompletionStatus.NoResponse);
            }
            switch (request)
            {
                case RequestFromPluginModbusRead read:
                    var registers = new short[read.Count];
                    for (int i = 0; i < registers.Length; i++)
                    {
                        Registers.TryGetValue((ushort)(read.Address + i), out registers[i]);
                    }
                    return new ResultToPluginRegisters(registers);
                case RequestFromPluginModbusWrite write:
                    for (int i = 0; i < write.Values.Length; i++)
                    {
                        Registers[(ushort)(write.Address + i)] = write.Values[i];
                    }
                    return new ResultToPlugin(CompletionStatus.Okay);
                case RequestFromPluginNativeRead nativeRead:
                    return new ResultToPluginNativeValues(nativeRead.Addresses.Select(a => NativeValues.GetValueOrDefault(a)).ToArray());
                case RequestFromPluginLogInfo logInfo:
                    return new ResultToPluginCookies(Cookies);
                default:
                    return new ResultToPlugin(CompletionStatus.NotSupported);
            }
        }

        public ResultSetToPlugin Send(RequestSetFromPlugin requestSet)
        {
            return new ResultSetToPlugin(requestSet.Requests.Select(Send).ToArray());
        }
    }
}
