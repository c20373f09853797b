// Stand-in for the Windows Runtime device enumeration (Windows.Devices.Enumeration), part of a
// device that is not rebuilt: a watcher lists the peripherals of the in-memory air
// (BluetoothAir.cs) when it starts, then reports their updates and removals until it stops.
using System.Collections.Generic;
using Windows.Devices.Bluetooth;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        AssociationEndpoint = 5
    }

    public enum DeviceWatcherStatus
    {
        Created = 0,
        Started = 1,
        EnumerationCompleted = 2,
        Stopped = 4
    }

    public sealed class DeviceInformation
    {
        private readonly Dictionary<string, object> properties;

        internal DeviceInformation(string id, string name, Dictionary<string, object> properties)
        {
            Id = id;
            Name = name;
            this.properties = properties;
        }

        public string Id { get; }

        public string Name { get; }

        public IReadOnlyDictionary<string, object> Properties => properties;

        public void Update(DeviceInformationUpdate updateInfo)
        {
            foreach (var property in updateInfo.Properties)
                properties[property.Key] = property.Value;
        }

        /// <summary>
        /// This stub ignores the filter, the extra properties and the kind, so the watcher lists
        /// every peripheral of the air, unlike Windows, which applies the query.
        /// </summary>
        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return new DeviceWatcher();
        }
    }

    public sealed class DeviceInformationUpdate
    {
        internal DeviceInformationUpdate(string id, IReadOnlyDictionary<string, object> properties)
        {
            Id = id;
            Properties = properties;
        }

        public string Id { get; }

        public IReadOnlyDictionary<string, object> Properties { get; }
    }

    public sealed class DeviceWatcher
    {
        internal DeviceWatcher()
        {
        }

        public DeviceWatcherStatus Status { get; private set; }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;

        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;

        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;

        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;

        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        /// <summary>
        /// Here Added and EnumerationCompleted are raised on the caller's thread before Start
        /// returns, whereas Windows raises them later on other threads.
        /// </summary>
        public void Start()
        {
            Status = DeviceWatcherStatus.Started;
            foreach (var peripheral in BluetoothAir.Watch(this))
                Added?.Invoke(this, new DeviceInformation(peripheral.Id, peripheral.Name, peripheral.Properties()));

            if (Status == DeviceWatcherStatus.Started)
            {
                Status = DeviceWatcherStatus.EnumerationCompleted;
                EnumerationCompleted?.Invoke(this, null);
            }
        }

        public void Stop()
        {
            BluetoothAir.Unwatch(this);
            Status = DeviceWatcherStatus.Stopped;
            Stopped?.Invoke(this, null);
        }

        internal void RaiseUpdated(DeviceInformationUpdate update)
        {
            Updated?.Invoke(this, update);
        }

        internal void RaiseRemoved(DeviceInformationUpdate update)
        {
            Removed?.Invoke(this, update);
        }
    }
}
