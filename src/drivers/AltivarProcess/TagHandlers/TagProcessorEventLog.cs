using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using MELSALIO.DataAcquisition.Udf.Plugins;
using System.Diagnostics.CodeAnalysis;


namespace MELSALIO.DataAcquisition.DeviceDrivers.AltivarProcess
{
    /// <summary>
    /// Handles Event Log function for the device. Linked to a dedicated tag ("Event Log") in the tag configuration,
    /// this class reads the device log and returns the log records to the caller (i.e. the driver).
    /// </summary>
    public class TagProcessorEventLog : TagProcessor
    {
        #region fields
        /// <summary>
        /// Positions in the response set. They must follow the order of the requests built in
        /// GetNewRecordRequest.
        /// </summary>
        private enum responseIndex { eventIndex0_10 = 0, eventandTimeIndex = 1, dateTimeIndex = 2, warningIndex = 3 }
        /// <summary>
        /// Last known Cookie value for the last read.
        /// </summary>
        private ulong _lastKnownRecordCookie;

        /// <summary>
        /// Tracked apart from the event cookie because the warning is one register slot, compared
        /// on its own at each poll.
        /// </summary>
        private ulong _lastKnownRecordWarningCookie;

        /// <summary>
        /// Event Block Address Constants.
        /// </summary>
        private const ushort _eventBlockStartAddress = 7121;

        private const ushort _eventAndTimeBlockStartAddress = 7600;

        private const ushort _dateTimeBlockStartAddress = 7300;

        private const ushort _warningBlockStartAddress = 12890;

        /// <summary>
        /// Used as the effect handle for event ids that have no entry in EventlogData.
        /// </summary>
        private const string EventLogUnknownHandleValueRegister = "177209643";

        /// <summary>
        /// Each register holds the handle count for the block at the same index in StartAddress.
        /// </summary>
        private static readonly string[] EventLogHandleValueRegister = new string[] { "177209644", "177209645" };

        /// <summary>
        /// Handle n (counted from 1) of block j is read from address StartAddress[j] + n.
        /// </summary>
        private static readonly int[] StartAddress = new int[] { 177209344, 177209886 };
        private List<LogRecordEvent> _eventRecordBufferList;


        #endregion

        #region Constructors

        public TagProcessorEventLog(string tag) : base(tag)
        {
            _eventRecordBufferList = new List<LogRecordEvent>();
        }

        #endregion

        #region Override methods

        /// <summary>
        /// Initializes log configuration. The driver recognizes the device log by the dedicated tag. It decides 
        /// whether to call InitializeLogConfiguration and PollLog based on down-casting of the tag processor object
        /// to TagProcessorLog. When log configuration is initialized, the device returns a set of Cookie values. Cookies
        /// primary functionality is identification of the previously loaded log records, so that when the PollLog is
        /// called, it will return only records which were added since the last time InitializeLogConfiguration was called.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public override ResultFromPlugin InitializeLogConfiguration(IDevice device)
        {
            // The handle table is loaded first, so that the following polls can map event ids to
            // text.
            ReadHandleValuesFromTranslator(device);
            return RetrieveCookieFromTranslator(device);
        }

        /// <summary>
        /// Retrieves the specified number of records from the log.
        /// </summary>
        /// <param name="device">Device we're talking to</param>
        /// <param name="maxNumberOfEntries">
        /// Maximum number of log entries to read from the device. This should be respected
        /// only in case of a single response from the device containing all the requested records.
        /// If the device sends more records than requested due to limitations like Modbus register
        /// block length, the driver will take all the records in the response.
        /// </param>
        /// <param name="doDownload">Not in use in v8.4.  Always true.</param>
        /// <returns></returns>
        public override ResultFromPlugin PollLog(IDevice device, int maxNumberOfEntries, bool doDownload)
        {
            ResultFromPluginRecord[] records = null;
            // The returned log cookie is always 0. The read position is kept in
            // _lastKnownRecordCookie and _lastKnownRecordWarningCookie instead.
            var currentLogCookie = 0;
            // Refreshes _lastKnownRecordCookie before reading. If this fails, nothing is read.
            var status = RetrieveCookieFromTranslator(device).Status;
            if (status != CompletionStatus.Okay)
            {
                return new ResultFromPluginJustStatus(status);
            }

            var requests = GetNewRecordRequest();
            if (device != null && requests.Length > 0)
            {
                var response = device.Send(new RequestSetFromPlugin(requests));
                // A single failed block ends the poll with that status, and no records are
                // returned.
                var failedResponse = response?.Responses.FirstOrDefault(r => !r.IsOkay);
                if (failedResponse != null)
                {
                    return new ResultFromPluginJustStatus(failedResponse.Status);
                }
                records = UpdateRecordsFromResponse(device, response);
            }
            return new ResultFromPluginLogPoll(null, currentLogCookie, records);
        }
        #endregion

        #region Private methods

        private ResultFromPlugin RetrieveCookieFromTranslator(IDevice device)
        {
            // Only log 0 is queried, and only the cookie stored under key 0 is used.
            var addresses = new int[1] { 0 };
            var result = device.Send(new RequestFromPluginLogInfo(null, addresses));
            if (!result.IsOkay)
                return new ResultFromPluginJustStatus(result.Status);
            var cookiesResult = result as ResultToPluginCookies;
            if (cookiesResult == null)
                return new ResultFromPluginJustStatus(CompletionStatus.MainDataTypeMismatch);

            ulong cookieValue;
            // If no cookie comes back, the previous value is kept and the result is still Okay.
            if (cookiesResult.Cookies != null && cookiesResult.Cookies.TryGetValue(0, out cookieValue))
            {
                _lastKnownRecordCookie = cookieValue;
            }
            return new ResultFromPluginJustStatus(CompletionStatus.Okay);
        }

        /// <summary>
        /// Parse the response from the device and form the Log Records.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private ResultFromPluginRecord[] UpdateRecordsFromResponse(IDevice device, ResultSetToPlugin response)
        {
            var eventItems = new List<short>();
            var filteredDate = new List<short>();
            var filteredTime = new List<short>();

            short warningEventId = 0;
            short warningDate = 0;
            short warningTime = 0;

            if (device != null && response != null)
            {
                // Cleared so that each poll returns only the records found in this response.
                _eventRecordBufferList.Clear();
                var resultAsArray = response.Responses.ToArray();

                if (resultAsArray != null)
                {
                    // Builds 16 parallel entries. Events come from Value[0] and Value[80..88] of
                    // the event block, then Value[0..5] of the event-and-time block. Dates come
                    // from Value[0..9] and Value[100..105], times from Value[10..19] and
                    // Value[110..115].
                    eventItems.Add((resultAsArray[(int)responseIndex.eventIndex0_10] as ResultToPluginRegisters).Value[0]);
                    for (int i = 0; i < 10; i++)
                    {
                        if (i < 9)
                        {
                            eventItems.Add((resultAsArray[(int)responseIndex.eventIndex0_10] as ResultToPluginRegisters).Value[80 + i]);
                        }
                        filteredDate.Add((resultAsArray[(int)responseIndex.dateTimeIndex] as ResultToPluginRegisters).Value[i]);
                        filteredTime.Add((resultAsArray[(int)responseIndex.dateTimeIndex] as ResultToPluginRegisters).Value[10 + i]);
                    }
                    for (int i = 0; i < 6; i++)
                    {
                        eventItems.Add((resultAsArray[(int)responseIndex.eventandTimeIndex] as ResultToPluginRegisters).Value[i]);
                        filteredDate.Add((resultAsArray[(int)responseIndex.eventandTimeIndex] as ResultToPluginRegisters).Value[100 + i]);
                        filteredTime.Add((resultAsArray[(int)responseIndex.eventandTimeIndex] as ResultToPluginRegisters).Value[110 + i]);

                    }
                    // Warning ids are shifted by 1000 before the lookup and the cookie; a raw 5
                    // becomes 1005. The cast to short wraps for raw values above 31767.
                    warningEventId = (short)((resultAsArray[(int)responseIndex.warningIndex] as ResultToPluginRegisters).Value[0] + 1000);
                    warningDate = (resultAsArray[(int)responseIndex.warningIndex] as ResultToPluginRegisters).Value[1];
                    warningTime = (resultAsArray[(int)responseIndex.warningIndex] as ResultToPluginRegisters).Value[2];
                }
                ulong cookie = 0;
                // The scan stops at the first entry whose cookie equals the last known cookie.
                // Only the entries before it are treated as new.
                for (int j = 0; j < 16; j++)
                {
                    uint logRecordTypeInfo = 0;
		            var timestamp = Utilities.GetTimestamp(device.GetTimesyncInfo(), filteredDate[j], filteredTime[j]);

                    // The cookie identifies an entry by its timestamp and event number. This loop
                    // never updates _lastKnownRecordCookie.
                    cookie = prepareCookie(timestamp, eventItems[j]);
                    if (cookie == _lastKnownRecordCookie)
                    {
                        break;
                    }
                    String seqNumber = string.Empty;
                    var logEntry = prepareLogRecordEntry(device, eventItems[j]);
                    LogRecordEvent record = new LogRecordEvent(timestamp, logRecordTypeInfo, 0x00, eventItems[j].ToString(), logEntry.cause, seqNumber, logEntry.effect, logEntry.effectValue, cookie);
                    _eventRecordBufferList.Add(record);
                     
                }

                var warningTimeStamp = Utilities.GetTimestamp(device.GetTimesyncInfo(), warningDate, warningTime);                        
                var warningCookie = prepareCookie(warningTimeStamp, warningEventId);

                // The warning is reported only when its cookie changes. The field starts at 0, so
                // the first poll of a new processor reports the current warning.
                if (warningCookie != _lastKnownRecordWarningCookie)
                {
                    var warningLogEntry = prepareLogRecordEntry(device, warningEventId);
                    String seqNum = string.Empty;
                    LogRecordEvent warningRecord = new LogRecordEvent(warningTimeStamp, 0x00, 0x00, warningEventId.ToString(), warningLogEntry.cause, seqNum, warningLogEntry.effect, warningLogEntry.effectValue, cookie);
                    _lastKnownRecordWarningCookie = warningCookie;
                    _eventRecordBufferList.Add(warningRecord);
                }
            }

            return UpdateEvents();
        }

        /// <summary>
        /// Gets the new event records read from received response and returns the array of records. 
        /// </summary>
        /// <returns></returns>
        private ResultFromPluginRecord[] UpdateEvents()
        {
            var records = new List<ResultFromPluginRecord>();
            
            if (_eventRecordBufferList != null &&_eventRecordBufferList.Count > 0)
            {
                // Records are returned in reverse of buffer order. The warning record was added
                // last, so it comes first.
                foreach (var item in _eventRecordBufferList.AsEnumerable().Reverse())
                {
                    records.Add(item);
                }
            }
            return records.ToArray();
        }

        /// <summary>
        /// Prepares Unique cookie
        /// </summary>
        /// <param name="ts"></param>
        /// <param name="eventNum"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        static private ulong prepareCookie(Timestamp ts, short eventNum)
        {
            // Ticks plus event number: ticks T and event 42 give T + 42. In an unchecked context a
            // negative event number wraps, which in effect subtracts it from T.
            return (ulong)ts.Value.Ticks + (ulong)eventNum;
        }

        /// <summary>
        /// Creates all the read requests necessary to download Log Records.
        /// </summary>
        /// <returns></returns> 
        static private RequestFromPlugin[] GetNewRecordRequest()
        {
            // The order must match responseIndex. The lengths cover the highest indices read: 100
            // covers Value[88], 122 covers Value[115], 20 covers Value[19] and 3 covers Value[2].
            List<RequestFromPlugin> requestList = new List<RequestFromPlugin>
            {
                new RequestFromPluginModbusRead(_eventBlockStartAddress, 100),
                new RequestFromPluginModbusRead(_eventAndTimeBlockStartAddress, 122),
                new RequestFromPluginModbusRead(_dateTimeBlockStartAddress, 20),
                new RequestFromPluginModbusRead(_warningBlockStartAddress, 3)
            };
            return requestList.ToArray();
        }

        /// <summary>
        ///  Prepare the Log record structure
        /// </summary>
        /// <param name="device"></param>
        /// <param name="eventId"></param>
        /// <returns></returns>
        private static EventlogRecord prepareLogRecordEntry(IDevice device, short eventId)
        {
            var altivarDevice = device.Device as DeviceAltivarProcess;
            EventlogRecord record;    

            // Uses the table that ReadHandleValuesFromTranslator stored on the device object.
            if (altivarDevice.EventlogData.ContainsKey(eventId))
            {
                record = altivarDevice.EventlogData[eventId];
            }
            else
            {
                // The cause shows the id in hex: 26 gives "unknown(0x1A)" and -1 gives
                // "unknown(0xFFFF)".
                record.cause = "unknown(0x" + eventId.ToString("X") + ")";
                record.effect = "H:" + EventLogUnknownHandleValueRegister;
                record.effectValue = "";
            }
            return record;
        }

        private static bool ReadHandleValuesFromTranslator(IDevice device)
        {
            int handleCount = 0;
            var resultString = "";
            var addressCount = 2;

            // The first read returns one handle count per block in StartAddress.
            var result = device.Send(new RequestFromPluginNativeRead(EventLogHandleValueRegister));
            if (result.IsOkay)
            {
                var altivarDevice = device.Device as DeviceAltivarProcess;
		        // Clear our set of event log handle values in prep for reading them again.
                altivarDevice.EventlogData.Clear();

                var rawValue = (result as ResultToPluginNativeValues).RawValue;
                for (int j = 0; j < addressCount; j++)
                {
                    // A count that is not an Int32 leaves handleCount at its previous value, which
                    // is the prior block's count or 0.
                    if (rawValue[j] != null && rawValue[j].GetType() == typeof(Int32))
                    {
                        handleCount = (Int32)rawValue[j];
                    }

                    // Addresses StartAddress[j] + 1 through StartAddress[j] + handleCount, as
                    // strings. A count of 3 for block 0 gives "177209345" through "177209347".
                    var addressList = Enumerable.Range(1, handleCount).Select(x => (StartAddress[j] + x).ToString()).ToArray();
                    // A count of zero ends the whole load, so later blocks are skipped.
                    // InitializeLogConfiguration ignores the return value.
                    if (!addressList.Any())
                        return false;

                    var resultTag = device.Send(new RequestFromPluginNativeRead(addressList));

                    if (resultTag.IsOkay)
                    {
                        for (int i = 0; i < handleCount; i++)
                        {
                            var value = (resultTag as ResultToPluginNativeValues).RawValue[i];
                            resultString = "";
                            if (value != null)
                            {
                                resultString = (string)value;
                            }

                            if (!string.IsNullOrEmpty(resultString))
                            {
                                // After splitting on ';' and ':', token 1 is the cause, token 2
                                // the event id and token 3 the effect value. At least four tokens
                                // are needed.
                                var tokens = resultString.Split(new char[] { ';', ':' });

                                EventlogRecord record;
                                record.cause = "H:" + tokens[1];
                                // The effect records the address the handle was read from.
                                var address = StartAddress[j] + i + 1;
                                record.effect = "H:" + address.ToString(CultureInfo.CurrentCulture);
                                record.effectValue = tokens[3];

                                // Int32.Parse throws on a non-numeric id, and Add throws when an
                                // event id is already present.
                                var parsedEventId = Int32.Parse(tokens[2]);
                                altivarDevice.EventlogData.Add(parsedEventId, record);
                            }
                        }
                    }
                }
            }

            // Returns true even when some reads failed.
            return true;
        }

		#endregion
	}

	/// <summary>
	/// struct for the event log.
	/// </summary>
	struct EventlogRecord
	{
		public string cause;
		public string effectValue;
		public string effect;
	}
}
