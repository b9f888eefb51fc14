// Stand-in for the UDF core driver's plug-in framework: the statuses and the results passed between the core driver and a plug-in.
using System.Collections.Generic;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    public enum CompletionStatus
    {
        Okay,
        MainDataTypeMismatch,
        SafetyViolation,
        InvalidDataFormatOfTag,
        NotSupported,
        NoResponse
    }

    #region Results to the plug-in

    public class ResultToPlugin
    {
        public ResultToPlugin(CompletionStatus status)
        {
            Status = status;
        }

        public CompletionStatus Status { get; }

        public bool IsOkay => Status == CompletionStatus.Okay;
    }

    public class ResultToPluginRegisters : ResultToPlugin
    {
        public ResultToPluginRegisters(short[] value) : base(CompletionStatus.Okay)
        {
            Value = value;
        }

        public short[] Value { get; }
    }

    /// <summary>
    /// The translator's native values, one per address asked, null where there is none.
    /// </summary>
    public class ResultToPluginNativeValues : ResultToPlugin
    {
        public ResultToPluginNativeValues(object[] rawValue) : base(CompletionStatus.Okay)
        {
            RawValue = rawValue;
        }

        public object[] RawValue { get; }
    }

    /// <summary>
    /// The cookies that the core driver stored, by log address.
    /// </summary>
    public class ResultToPluginCookies : ResultToPlugin
    {
        public ResultToPluginCookies(IDictionary<int, ulong> cookies) : base(CompletionStatus.Okay)
        {
            Cookies = cookies;
        }

        public IDictionary<int, ulong> Cookies { get; }
    }

    public class ResultSetToPlugin
    {
        public ResultSetToPlugin(ResultToPlugin[] responses)
        {
            Responses = responses;
        }

        public ResultToPlugin[] Responses { get; }
    }

    #endregion

    #region Results from the plug-in

    public abstract class ResultFromPlugin
    {
        protected ResultFromPlugin(CompletionStatus status)
        {
            Status = status;
        }

        public CompletionStatus Status { get; }
    }

    public class ResultFromPluginJustStatus : ResultFromPlugin
    {
        public ResultFromPluginJustStatus(CompletionStatus status) : base(status)
        {
        }
    }

    public class ResultFromPluginString : ResultFromPlugin
    {
        public ResultFromPluginString(string value) : this(CompletionStatus.Okay, value)
        {
        }

        public ResultFromPluginString(CompletionStatus status, string value) : base(status)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public class ResultFromPluginDouble : ResultFromPlugin
    {
        public ResultFromPluginDouble(CompletionStatus status, double value) : base(status)
        {
            Value = value;
        }

        public double Value { get; }
    }

    /// <summary>
    /// The new records of one poll of a device log.
    /// </summary>
    public class ResultFromPluginLogPoll : ResultFromPlugin
    {
        public ResultFromPluginLogPoll(string logName, int cookie, ResultFromPluginRecord[] records) : base(CompletionStatus.Okay)
        {
            LogName = logName;
            Cookie = cookie;
            Records = records;
        }

        public string LogName { get; }

        public int Cookie { get; }

        public ResultFromPluginRecord[] Records { get; }
    }

    /// <summary>
    /// One record of a device log.
    /// </summary>
    public abstract class ResultFromPluginRecord
    {
    }

    /// <summary>
    /// One event of a device log. The core driver stores the cookie of the last record it saved.
    /// </summary>
    public class LogRecordEvent : ResultFromPluginRecord
    {
        public LogRecordEvent(Timestamp timestamp, uint logRecordTypeInfo, uint flags, string eventCode, string cause, string sequenceNumber, string effect, string effectValue, ulong cookie)
        {
            Timestamp = timestamp;
            LogRecordTypeInfo = logRecordTypeInfo;
            Flags = flags;
            EventCode = eventCode;
            Cause = cause;
            SequenceNumber = sequenceNumber;
            Effect = effect;
            EffectValue = effectValue;
            Cookie = cookie;
        }

        public Timestamp Timestamp { get; }

        public uint LogRecordTypeInfo { get; }

        public uint Flags { get; }

        public string EventCode { get; }

        public string Cause { get; }

        public string SequenceNumber { get; }

        public string Effect { get; }

        public string EffectValue { get; }

        public ulong Cookie { get; }
    }

    #endregion
}
