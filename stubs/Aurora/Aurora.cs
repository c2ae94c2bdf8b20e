// Stands in for the host framework's Aurora namespace (see README): the environment that the host
// hands to the module's panels.
using System;
using System.Windows;
using Aurora.Api;

namespace Aurora
{
    /// <summary>
    /// A message the host publishes under an event id.
    /// </summary>
    public class AuroraEvent
    {
        public object Param { get; set; }
    }

    public interface IEventObservable
    {
        IObservable<AuroraEvent> AsObservable(string eventId);
    }

    public interface IDeviceManager
    {
        IDeviceConfig GetDeviceConfig(string deviceId);
    }

    public interface IAuroraEnvironment
    {
        IEventObservable EventObservable { get; }
        IDeviceManager DeviceManager { get; }
    }

    public static class ApplicationExt
    {
        /// <summary>
        /// The environment the host keeps in its application's properties.
        /// </summary>
        public static IAuroraEnvironment AuroraEnv(this Application application)
        {
            return application.Properties[nameof(IAuroraEnvironment)] as IAuroraEnvironment;
        }
    }
}
