using System;
using System.Collections.Generic;
using MELSALIO.DataAcquisition.Udf.Plugins;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable CA1307 // String.Replace has overloads that take chars as arguments, and we know we're only working with chars here.

namespace MELSALIO.DataAcquisition.DeviceDrivers.AltivarProcess
{
    /// <summary>
    /// This is a derived class for AltivarProcess family. It maps the supported tags to their tag processors
    /// and keeps the event log handle data read from the device.
    /// </summary>
    public class DeviceAltivarProcess : Device
    {
        #region Constructor

        // ReSharper disable once SuggestBaseTypeForParameter
        /// <summary>
        /// Constructs the AltivarProcess device driver object specifying the device ID so that the driver could manage
        /// multiple devices of the same type
        /// </summary>
        /// <param name="deviceId">Device ID is provided by core driver and it guaranteed to be unique to the CPU serial port</param>
        public DeviceAltivarProcess(int deviceId) : base(deviceId)
        {
            // Starts empty. Only TagProcessorEventLog.ReadHandleValuesFromTranslator fills this
            // table, when the log configuration is initialized.
            EventlogData = new Dictionary<int, EventlogRecord>();
        }

        #endregion

        #region Custom Properties
        /// <summary>
        /// Maps an event id to the text shown for it in log records. It lives on the device object,
        /// so every tag processor of this device sees the same table. A reload clears it and then
        /// refills it.
        /// </summary>
        internal Dictionary<int, EventlogRecord> EventlogData { get => eventlogData; set => eventlogData = value; }
        private Dictionary<int, EventlogRecord> eventlogData;

        #endregion

        public override void InitializeBatch()
        {
              // You may override this to create some device-specific initialization of the tag processor's bathes.
              // Note, this is a method of device, not tagProcessor object.
        }

        /// <summary>
        /// Creates the tag processor that handles the given tag. Each supported tag is handled by a dedicated
        /// tag processor class; unsupported tags get no tag processor.
        /// </summary>
        /// <param name="tag">Tag is provided by the UDF core driver and it is a tag name as it appears in tag configuration of the device</param>
        /// <returns>Tag Processor object for the defined tag. Can be null if the tag wasn't found, then the name will not show up in the
        /// tag configuration and you will get a message box from UDF core driver telling the name is not in the supported tags list</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        protected override TagProcessor GetNewTagProcessor(string tag)
        {
            // Matching is ordinal and case-sensitive. Each name listed here must also be a key in
            // the lookup table of the processor it goes to (AltivarTags or TagAddressDict).
            // Otherwise the read uses address 0 or reports SafetyViolation.
            switch (tag)
            {
                case "Time":
                case "LastAlarm":
                case "LastWarning":
                    return new TagProcessorDateTime(tag);
                case "Clock":
                    return new TagProcessorClock(tag);
                case "Revision":
                case "Commercial Ref":
                case "S64-M1K-21-87 Load":
                case "S64-M1K-21-87 Drive":
                case "S64-M1K-21-87 Motor":
                case "S64-M1K-21-87 IntoTheLoadInput":
                case "S64-M1K-21-87 OutOfTheLoadInput":
                case "S64-M1K-21-87 IntoTheLoadMotor":
                case "S64-M1K-21-87 OutOfTheLoadMotor":
                    return new TagProcessorReadValue(tag);
                case "Event Log":
                    return new TagProcessorEventLog(tag);
                // A null result marks the tag as unsupported.
                default:
                    return null;
           }
        }
    }

}
