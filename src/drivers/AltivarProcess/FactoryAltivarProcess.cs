/*
 * Gives the core driver a new DeviceAltivarProcess for each requested device ID and reports
 * framework version 2.
 */
using MELSALIO.DataAcquisition.Udf.Plugins;

namespace MELSALIO.DataAcquisition.DeviceDrivers.AltivarProcess
{
    public class FactoryAltivarProcess : DeviceFactory
    {
        protected override int SupportedFrameworkVersion => 2;

        public override Device GetNewDeviceObject(int deviceId)
        {
            return new DeviceAltivarProcess(deviceId);
        }
    }
}
