// Stand-in for the Windows Runtime GATT client (Windows.Devices.Bluetooth.GenericAttributeProfile),
// part of a device that is not rebuilt: the services of a remote peripheral of the in-memory air
// (BluetoothAir.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    /// <summary>
    /// Only Notify is defined here; the Windows Runtime enum also has None (0) and Indicate (2).
    /// </summary>
    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        Notify = 1
    }

    public sealed class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
        {
            Status = status;
            Services = services;
        }

        public GattCommunicationStatus Status { get; }

        public IReadOnlyList<GattDeviceService> Services { get; }
    }

    /// <summary>
    /// Unlike the Windows Runtime result, this one has no Status or ProtocolError, and it always
    /// holds the service's full list.
    /// </summary>
    public sealed class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(IReadOnlyList<GattCharacteristic> characteristics)
        {
            Characteristics = characteristics;
        }

        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
    }

    public sealed class GattDeviceService : IDisposable
    {
        private readonly RemotePeripheral peripheral;
        private readonly List<GattCharacteristic> characteristics;

        internal GattDeviceService(RemotePeripheral peripheral, Guid uuid, IEnumerable<Guid> characteristicUuids)
        {
            this.peripheral = peripheral;
            Uuid = uuid;
            characteristics = characteristicUuids.Select(c => new GattCharacteristic(peripheral, c)).ToList();
        }

        public Guid Uuid { get; }

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsAsync()
        {
            return new AsyncOperation<GattCharacteristicsResult>(new GattCharacteristicsResult(characteristics));
        }

        /// <summary>Ends the notifications of this service's characteristics.</summary>
        public void Dispose()
        {
            lock (peripheral.Subscribers)
                peripheral.Subscribers.RemoveAll(characteristics.Contains);
        }
    }

    public sealed class GattCharacteristic
    {
        private readonly RemotePeripheral peripheral;

        internal GattCharacteristic(RemotePeripheral peripheral, Guid uuid)
        {
            this.peripheral = peripheral;
            Uuid = uuid;
        }

        public Guid Uuid { get; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        /// <summary>
        /// The value passed is ignored: every call subscribes and reports Success, whereas Windows
        /// writes the given value, so that None there ends notifications.
        /// </summary>
        public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            lock (peripheral.Subscribers)
                if (!peripheral.Subscribers.Contains(this))
                    peripheral.Subscribers.Add(this);
            return new AsyncOperation<GattCommunicationStatus>(GattCommunicationStatus.Success);
        }

        internal void Notified(byte[] value)
        {
            ValueChanged?.Invoke(this, new GattValueChangedEventArgs(new ByteBuffer(value)));
        }
    }

    public sealed class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer characteristicValue)
        {
            CharacteristicValue = characteristicValue;
        }

        public IBuffer CharacteristicValue { get; }
    }
}
