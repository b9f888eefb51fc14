/*
 * Serves the firmware revision, commercial reference and S64-M1K-21-87 energy tags, each by a
 * Modbus read from the address mapped to its tag. ReadValue routes each tag by its name prefix to
 * one of three static readers. Each reader looks up the address, reads a fixed number of registers
 * and turns them into a string or a double. A failed read passes its own status through. A missing
 * address, an unknown prefix or an out-of-range value gives SafetyViolation, and an empty or
 * all-ones reply gives InvalidDataFormatOfTag.
 */
using System;
using System.Collections.Generic;
using MELSALIO.DataAcquisition.Udf.Plugins;
using System.Diagnostics.CodeAnalysis;

namespace MELSALIO.DataAcquisition.DeviceDrivers.AltivarProcess
{
    /// <summary>
    /// Handles the tags which have the values to be fetched from the device.
    /// </summary>
    public class TagProcessorReadValue : TagProcessor
    {
        /// <summary>
        /// Maps each supported tag to the first register it reads. The keys must match the tag
        /// names that DeviceAltivarProcess sends to this class.
        /// </summary>
        private static readonly Dictionary<string, int> TagAddressDict = new Dictionary<string, int>()
        {
            {"Revision", 3303},
            {"Commercial Ref", 3320},
            {"S64-M1K-21-87 Load", 10637},
            {"S64-M1K-21-87 Drive", 10617},
            {"S64-M1K-21-87 Motor", 10602},
            {"S64-M1K-21-87 IntoTheLoadInput", 10627},
            {"S64-M1K-21-87 OutOfTheLoadInput", 10632},
            {"S64-M1K-21-87 IntoTheLoadMotor", 10607},
            {"S64-M1K-21-87 OutOfTheLoadMotor", 10612},
        };

        public TagProcessorReadValue(string tag) : base(tag)
        {
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="", Justification="UDF core library guarantees, device data is not going to be null")]
        public override ResultFromPlugin ReadValue(IDevice device)
        {
            // Only mapped tags are served. The prefix picks the decoder, so a new tag needs both a
            // map entry and a matching prefix.
            if (TagAddressDict.ContainsKey(Tag))
            {
                if (Tag.StartsWith("Rev", StringComparison.Ordinal))
                    return getDeviceFirmwareInfo(device, Tag);
                if (Tag.StartsWith("Commercial", StringComparison.Ordinal))
                    return getDeviceCommercialReference(device, Tag);
                if (Tag.StartsWith("S64-M1K-21-87", StringComparison.Ordinal))
                    return getS64M1K2187Value(device, Tag);
                return new ResultFromPluginJustStatus(CompletionStatus.SafetyViolation);
            }
            return new ResultFromPluginJustStatus(CompletionStatus.SafetyViolation);
        }

        /// <summary>
        /// Gets the device firmware info
        /// </summary>
        /// <param name="device"></param>
        /// <param name="Tag"></param>
        /// <returns></returns>
        private static ResultFromPlugin getDeviceFirmwareInfo(IDevice device, string Tag)
        {
            // TryGetValue leaves address at 0 when the tag is missing, and 0 is then treated as
            // "no address".
            var address = 0;
            TagAddressDict.TryGetValue(Tag, out address);
            string firmwareVersion;
            if (address != 0)
            {
                // The revision fits in one register.
                var result = device.Send(new RequestFromPluginModbusRead((ushort)address, 1));
                if (!result.IsOkay)
                {
                    return new ResultFromPluginJustStatus(result.Status);
                }

                var resultAsRegisters = result as ResultToPluginRegisters;
                var value = resultAsRegisters?.Value;
                // Expected device response (v1.8 IE10)
                // "1.8.21.10"
                if (!Utilities.checkAllBitHigh(value))
                {
                    // Formats the register as four hex digits. The first two become major and
                    // minor, and the last two follow "IE". For example, 0x1821 gives "1821" and
                    // then "V1.8IE21". A negative short still formats as four digits.
                    var reg1Value = value[0].ToString("X4");
                    var reg2Value = reg1Value.Substring(2);

                    firmwareVersion = "V" + reg1Value[0] + "." + reg1Value[1] + "IE" + reg2Value;
                }
                else
                {
                    return new ResultFromPluginJustStatus(CompletionStatus.InvalidDataFormatOfTag);
                }
            }
            else
            {
                return new ResultFromPluginJustStatus(CompletionStatus.SafetyViolation);
            }

            return new ResultFromPluginString(CompletionStatus.Okay, firmwareVersion);
        }

        /// <summary>
        /// Gets the device commercial reference
        /// </summary>
        /// <param name="device"></param>
        /// <param name="Tag"></param>
        /// <returns></returns>
        private static ResultFromPlugin getDeviceCommercialReference(IDevice device, string Tag)
        {
            var address = 0;
            var responseString = "";
            TagAddressDict.TryGetValue(Tag, out address);
            if (address != 0)
            {
                // Eighteen registers hold up to 36 characters, two per register.
                var result = device.Send(new RequestFromPluginModbusRead((ushort)address, 18));
                if (!result.IsOkay)
                {
                    return new ResultFromPluginJustStatus(result.Status);
                }

                var resultAsRegisters = result as ResultToPluginRegisters;
                var value = resultAsRegisters?.Value;
                // An all-zero block means no reference is stored.
                if (!Utilities.checkAllZeroes(value))
                {
                    for (int i = 0; i < value.Length; i++)
                    {
                        // Splits each register into its high and low byte and converts each byte
                        // to a character. For example, 0x4142 gives "AB".
                        var reg = value[i].ToString("X4");
                        var ascii1 = Convert.ToInt32(reg.Substring(0, 2), 16);
                        var ascii2 = Convert.ToInt32(reg.Substring(2), 16);

                        // Zero bytes become spaces, so 0x4100 gives "A ", and the final Trim
                        // strips the padding.
                        var char_1 = ascii1 != 0 ? Convert.ToChar(ascii1) : ' ';
                        var char_2 = ascii2 != 0 ? Convert.ToChar(ascii2) : ' ';

                        responseString += char_1 + "" + char_2;
                    }
                }
                else
                {
                    return new ResultFromPluginJustStatus(CompletionStatus.InvalidDataFormatOfTag);
                }
            }
            else
            {
                return new ResultFromPluginJustStatus(CompletionStatus.SafetyViolation);
            }

            // Trim removes the spaces made from zero bytes at either end.
            return new ResultFromPluginString(CompletionStatus.Okay, responseString.Trim());
        }

        /// <summary>
        /// Reads all the kWh reading from the device and formats it for the valid rreadings
        /// </summary>
        /// <param name="device"></param>
        /// <param name="Tag"></param>
        /// <returns></returns>
        private static ResultFromPlugin getS64M1K2187Value(IDevice device, string Tag)
        {
            var address = 0;
            double res = 0;
            TagAddressDict.TryGetValue(Tag, out address);
            if (address != 0)
            {
                // Four registers make one energy reading.
                var result = device.Send(new RequestFromPluginModbusRead((ushort)address, 4));
                if (!result.IsOkay)
                {
                    return new ResultFromPluginJustStatus(result.Status);
                }

                var resultAsRegisters = result as ResultToPluginRegisters;
                var value = resultAsRegisters?.Value;
                // getSigned64 weights the four signed registers by 1, 1000, 10^6 and 10^9. For
                // example, registers 500 and 2, with the others at 0, give 2500. It accepts only
                // results within ±10^16.
                if (Utilities.getSigned64(value[0], value[1], value[2], value[3], out res))
                {
                    return new ResultFromPluginDouble(CompletionStatus.Okay, res);
                }
                // A combined value outside ±10^16 is rejected.
                return new ResultFromPluginJustStatus(CompletionStatus.SafetyViolation);
            }
            return new ResultFromPluginJustStatus(CompletionStatus.SafetyViolation);
        }
    }
}
