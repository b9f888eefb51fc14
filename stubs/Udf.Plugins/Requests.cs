// Stand-in for the UDF core driver's plug-in framework: the requests that a plug-in sends through IDevice.
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    public enum ModbusPrimaryDataType
    {
        HoldingRegister
    }

    public abstract class RequestFromPlugin
    {
    }

    /// <summary>
    /// Reads Count holding registers from Address on.
    /// </summary>
    public class RequestFromPluginModbusRead : RequestFromPlugin
    {
        public RequestFromPluginModbusRead(ushort address, ushort count)
        {
            Address = address;
            Count = count;
        }

        public ushort Address { get; }

        public ushort Count { get; }
    }

    /// <summary>
    /// Writes Values from Address on.
    /// </summary>
    public class RequestFromPluginModbusWrite : RequestFromPlugin
    {
        public RequestFromPluginModbusWrite(ModbusPrimaryDataType dataType, ushort address, short[] values)
        {
            DataType = dataType;
            Address = address;
            Values = values;
        }

        public ModbusPrimaryDataType DataType { get; }

        public ushort Address { get; }

        public short[] Values { get; }
    }

    /// <summary>
    /// Reads the translator's native values at Addresses.
    /// </summary>
    public class RequestFromPluginNativeRead : RequestFromPlugin
    {
        public RequestFromPluginNativeRead(string[] addresses)
        {
            Addresses = addresses;
        }

        public string[] Addresses { get; }
    }

    /// <summary>
    /// Reads the cookies that the core driver stored for the logs at LogAddresses.
    /// </summary>
    public class RequestFromPluginLogInfo : RequestFromPlugin
    {
        public RequestFromPluginLogInfo(string logName, int[] logAddresses)
        {
            LogName = logName;
            LogAddresses = logAddresses;
        }

        public string LogName { get; }

        public int[] LogAddresses { get; }
    }

    /// <summary>
    /// Several requests sent together; the answers come back in their order.
    /// </summary>
    public class RequestSetFromPlugin
    {
        public RequestSetFromPlugin(RequestFromPlugin[] requests)
        {
            Requests = requests;
        }

        public RequestFromPlugin[] Requests { get; }
    }
}
