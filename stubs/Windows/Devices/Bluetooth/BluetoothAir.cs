// Stand-in only, no part of the Windows Runtime: the in-memory Bluetooth air behind the stand-in
// stack, and the entry points with which a test or the example plays its far side: remote
// centrals that use the advertised GATT services, and remote peripherals that watchers find.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;

namespace Windows.Devices.Bluetooth
{
    public static class BluetoothAir
    {
        private static readonly object sync = new object();
        private static readonly List<GattServiceProvider> advertised = new List<GattServiceProvider>();
        private static readonly List<RemoteCentral> centrals = new List<RemoteCentral>();
        private static readonly List<RemotePeripheral> peripherals = new List<RemotePeripheral>();
        private static readonly List<DeviceWatcher> watchers = new List<DeviceWatcher>();

        public static RemoteCentral AddCentral(string id, string name)
        {
            var central = new RemoteCentral(id, name);
            lock (sync) centrals.Add(central);
            return central;
        }

        public static RemotePeripheral AddPeripheral(string id, string name, bool isConnectable, bool isConnected, bool isPaired)
        {
            var peripheral = new RemotePeripheral(id, name, isConnectable, isConnected, isPaired);
            lock (sync) peripherals.Add(peripheral);
            return peripheral;
        }

        /// <summary>Empties the air: no centrals, peripherals, advertisements or watchers.</summary>
        public static void Clear()
        {
            lock (sync)
            {
                advertised.Clear();
                centrals.Clear();
                peripherals.Clear();
                watchers.Clear();
            }
        }

        internal static void Advertise(GattServiceProvider provider)
        {
            lock (sync)
                if (!advertised.Contains(provider))
                    advertised.Add(provider);
        }

        internal static void StopAdvertising(GattServiceProvider provider)
        {
            lock (sync) advertised.Remove(provider);
        }

        internal static GattLocalCharacteristic Advertised(Guid characteristicUuid)
        {
            lock (sync)
                return advertised.SelectMany(p => p.Service.Characteristics).FirstOrDefault(c => c.Uuid == characteristicUuid);
        }

        internal static RemoteCentral Central(string id)
        {
            lock (sync) return centrals.FirstOrDefault(c => c.Id == id);
        }

        internal static BluetoothLEDevice Open(string id)
        {
            lock (sync)
            {
                var peripheral = peripherals.FirstOrDefault(p => p.Id == id);
                if (peripheral != null)
                {
                    var device = new BluetoothLEDevice(peripheral.Name, peripheral);
                    peripheral.Devices.Add(device);
                    return device;
                }
                var central = centrals.FirstOrDefault(c => c.Id == id);
                return central == null ? null : new BluetoothLEDevice(central.Name, null);
            }
        }

        /// <summary>Registers a started watcher and gives the peripherals present now.</summary>
        internal static List<RemotePeripheral> Watch(DeviceWatcher watcher)
        {
            lock (sync)
            {
                watchers.Add(watcher);
                return peripherals.ToList();
            }
        }

        internal static void Unwatch(DeviceWatcher watcher)
        {
            lock (sync) watchers.Remove(watcher);
        }

        internal static void Updated(RemotePeripheral peripheral, bool removed)
        {
            List<DeviceWatcher> running;
            lock (sync)
            {
                if (removed)
                    peripherals.Remove(peripheral);
                running = watchers.ToList();
            }
            var update = new DeviceInformationUpdate(peripheral.Id, removed ? new Dictionary<string, object>() : peripheral.Properties());
            foreach (var watcher in running)
            {
                if (removed)
                    watcher.RaiseRemoved(update);
                else
                    watcher.RaiseUpdated(update);
            }
        }
    }

    /// <summary>A remote device in the central role, such as a keyboard, with one GATT session.</summary>
    public sealed class RemoteCentral
    {
        private readonly Dictionary<Guid, List<byte[]>> notified = new Dictionary<Guid, List<byte[]>>();

        internal RemoteCentral(string id, string name)
        {
            Id = id;
            Name = name;
            Session = new GattSession(id);
        }

        public string Id { get; }

        public string Name { get; }

        internal GattSession Session { get; }

        /// <summary>Subscribes to an advertised characteristic; false when none is advertised.</summary>
        public bool Subscribe(Guid characteristicUuid)
        {
            var characteristic = BluetoothAir.Advertised(characteristicUuid);
            characteristic?.Subscribe(Session, true);
            return characteristic != null;
        }

        public void Unsubscribe(Guid characteristicUuid)
        {
            BluetoothAir.Advertised(characteristicUuid)?.Subscribe(Session, false);
        }

        public void SetSessionStatus(GattSessionStatus status)
        {
            Session.SetStatus(status);
        }

        /// <summary>Completes when the server has taken the write.</summary>
        public Task WriteAsync(Guid characteristicUuid, byte[] value, bool withResponse)
        {
            return Find(characteristicUuid).Write(Session, value, withResponse ? GattWriteOption.WriteWithResponse : GattWriteOption.WriteWithoutResponse);
        }

        public Task<byte[]> ReadAsync(Guid characteristicUuid)
        {
            return Find(characteristicUuid).Read(Session);
        }

        /// <summary>The values notified to this central on one characteristic, oldest first.</summary>
        public IReadOnlyList<byte[]> Notified(Guid characteristicUuid)
        {
            lock (notified)
                return notified.TryGetValue(characteristicUuid, out var values) ? values.ToList() : new List<byte[]>();
        }

        internal void Receive(Guid characteristicUuid, byte[] value)
        {
            lock (notified)
            {
                if (!notified.ContainsKey(characteristicUuid))
                    notified[characteristicUuid] = new List<byte[]>();
                notified[characteristicUuid].Add((byte[])value.Clone());
            }
        }

        private static GattLocalCharacteristic Find(Guid characteristicUuid)
        {
            return BluetoothAir.Advertised(characteristicUuid) ?? throw new InvalidOperationException("No advertised characteristic " + characteristicUuid);
        }
    }

    /// <summary>A remote device in the peripheral role, with GATT services that notify.</summary>
    public sealed class RemotePeripheral
    {
        private bool isConnectable, isConnected, isPaired;

        internal RemotePeripheral(string id, string name, bool isConnectable, bool isConnected, bool isPaired)
        {
            Id = id;
            Name = name;
            this.isConnectable = isConnectable;
            this.isConnected = isConnected;
            this.isPaired = isPaired;
        }

        public string Id { get; }

        public string Name { get; }

        internal Dictionary<Guid, Guid[]> Services { get; } = new Dictionary<Guid, Guid[]>();

        internal List<BluetoothLEDevice> Devices { get; } = new List<BluetoothLEDevice>();

        internal List<GattCharacteristic> Subscribers { get; } = new List<GattCharacteristic>();

        public void AddService(Guid serviceUuid, params Guid[] characteristicUuids)
        {
            Services[serviceUuid] = characteristicUuids;
        }

        /// <summary>Changes the advertised flags; running watchers report the update.</summary>
        public void Update(bool isConnectable, bool isConnected, bool isPaired)
        {
            this.isConnectable = isConnectable;
            this.isConnected = isConnected;
            this.isPaired = isPaired;
            BluetoothAir.Updated(this, false);
        }

        /// <summary>Takes the peripheral out of the air; running watchers report the removal.</summary>
        public void Remove()
        {
            BluetoothAir.Updated(this, true);
        }

        public void Notify(Guid characteristicUuid, byte[] value)
        {
            List<GattCharacteristic> subscribed;
            lock (Subscribers) subscribed = Subscribers.Where(c => c.Uuid == characteristicUuid).ToList();
            subscribed.ForEach(c => c.Notified(value));
        }

        /// <summary>Drops the connection of every device object opened on this peripheral.</summary>
        public void Drop()
        {
            lock (Subscribers) Subscribers.Clear();
            Devices.ToList().ForEach(d => d.Disconnected());
        }

        internal Dictionary<string, object> Properties()
        {
            return new Dictionary<string, object>
            {
                { "System.Devices.Aep.Bluetooth.Le.IsConnectable", isConnectable },
                { "System.Devices.Aep.IsConnected", isConnected },
                { "System.Devices.Aep.IsPaired", isPaired }
            };
        }
    }
}
