// Stand-in for the Windows Runtime Bluetooth LE device (Windows.Devices.Bluetooth), a device that
// is not rebuilt: it opens the devices of the in-memory air (BluetoothAir.cs).
using System;
using System.Linq;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothError
    {
        Success = 0,
        RadioNotAvailable = 1
    }

    public enum BluetoothConnectionStatus
    {
        Disconnected = 0,
        Connected = 1
    }

    public sealed class BluetoothDeviceId
    {
        internal BluetoothDeviceId(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public sealed class BluetoothLEDevice : IDisposable
    {
        private readonly RemotePeripheral peripheral;

        internal BluetoothLEDevice(string name, RemotePeripheral peripheral)
        {
            Name = name;
            this.peripheral = peripheral;
        }

        public string Name { get; }

        public BluetoothConnectionStatus ConnectionStatus { get; private set; }

        public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged;

        /// <summary>Answers for every device that the air knows, null for any other id.</summary>
        public static IAsyncOperation<BluetoothLEDevice> FromIdAsync(string deviceId)
        {
            return new AsyncOperation<BluetoothLEDevice>(BluetoothAir.Open(deviceId));
        }

        /// <summary>Connects to a peripheral and lists its services; a central serves none.</summary>
        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesAsync()
        {
            if (peripheral == null)
                return new AsyncOperation<GattDeviceServicesResult>(new GattDeviceServicesResult(GattCommunicationStatus.Unreachable, new GattDeviceService[0]));

            ConnectionStatus = BluetoothConnectionStatus.Connected;
            var services = peripheral.Services.Select(s => new GattDeviceService(peripheral, s.Key, s.Value)).ToList();
            return new AsyncOperation<GattDeviceServicesResult>(new GattDeviceServicesResult(GattCommunicationStatus.Success, services));
        }

        internal void Disconnected()
        {
            ConnectionStatus = BluetoothConnectionStatus.Disconnected;
            ConnectionStatusChanged?.Invoke(this, null);
        }

        public void Dispose()
        {
            peripheral?.Devices.Remove(this);
        }
    }
}
