// Stand-in for the UDF core driver's plug-in framework: the base classes that a device driver plug-in derives from.
using System.Collections.Generic;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// The plug-in's entry point: the core driver asks it for one device object per configured device.
    /// </summary>
    public abstract class DeviceFactory
    {
        /// <summary>
        /// The framework version that the plug-in was written for.
        /// </summary>
        protected abstract int SupportedFrameworkVersion { get; }

        /// <summary>
        /// The framework version that the plug-in was written for, as the core driver reads it.
        /// </summary>
        public int FrameworkVersion => SupportedFrameworkVersion;

        public abstract Device GetNewDeviceObject(int deviceId);
    }

    /// <summary>
    /// One device handled by the plug-in. It keeps one tag processor per tag.
    /// </summary>
    public abstract class Device
    {
        private readonly Dictionary<string, TagProcessor> tagProcessors = new Dictionary<string, TagProcessor>();

        protected Device(int deviceId)
        {
            DeviceId = deviceId;
        }

        public int DeviceId { get; }

        public virtual void InitializeBatch()
        {
        }

        /// <summary>
        /// Gives the tag's processor, created through GetNewTagProcessor the first time and kept.
        /// </summary>
        /// <param name="tag">Tag name as it appears in the tag configuration of the device</param>
        /// <returns>The tag processor, or null when the plug-in does not support the tag</returns>
        public TagProcessor GetTagProcessor(string tag)
        {
            if (!tagProcessors.TryGetValue(tag, out var tagProcessor))
            {
                tagProcessor = GetNewTagProcessor(tag);
                if (tagProcessor != null)
                {
                    tagProcessors.Add(tag, tagProcessor);
                }
            }
            return tagProcessor;
        }

        protected abstract TagProcessor GetNewTagProcessor(string tag);
    }

    /// <summary>
    /// Handles one tag of a device. Each call answers a not-supported status unless the plug-in overrides it.
    /// </summary>
    public abstract class TagProcessor
    {
        protected TagProcessor(string tag)
        {
            Tag = tag;
        }

        public string Tag { get; }

        public virtual ResultFromPlugin ReadValue(IDevice device)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupported);
        }

        public virtual ResultFromPlugin SynchronizeClock(IDevice device, string timeZoneId, bool inLocalTime, bool withDst, bool doNotExecute, string user, string password)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupported);
        }

        public virtual ResultFromPlugin InitializeLogConfiguration(IDevice device)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupported);
        }

        public virtual ResultFromPlugin PollLog(IDevice device, int maxNumberOfEntries, bool doDownload)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupported);
        }
    }

    /// <summary>
    /// The core driver's channel to one device.
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// The device object that the plug-in's factory made for this device.
        /// </summary>
        Device Device { get; }

        TimesyncInfo GetTimesyncInfo();

        ResultToPlugin Send(RequestFromPlugin request);

        ResultSetToPlugin Send(RequestSetFromPlugin requestSet);
    }
}
