/*
 * Connects to one remote peripheral as a GATT client and turns its notifications into messages for
 * the owning GattClientContext. Connect opens the device by Id, keeps every service whose Uuid
 * GattServiceUuidHelper.IsAlrolioService accepts, and subscribes to notifications on all their
 * characteristics. Incoming values go through BLEMessageBuilder, and only completed messages reach
 * the context; a drop to Disconnected is reported too. Dispose can follow a failed Connect as
 * well, since it releases whatever Connect had gathered so far.
 */
using GarneLor.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Security.Cryptography;

namespace GarneLor.Bluetooth.LE
{
    /// <summary>
    /// A peripheral found by GattClientContext's watcher; Connect subscribes to the notifications of
    /// its AlroLio services and reports them to the context.
    /// </summary>
    public class GattBluetoothLEDevice : IDisposable
    {
        private readonly GattClientContext _context;
        private BluetoothLEDevice _device;
        /// <summary>
        /// Every accepted service is kept, even one whose characteristics all fail to subscribe, so
        /// that Dispose can release it.
        /// </summary>
        private List<GattDeviceService> _services = new List<GattDeviceService>();
        /// <summary>
        /// Only characteristics whose notification write succeeded; its count alone decides whether
        /// Connect succeeds.
        /// </summary>
        private List<GattCharacteristic> _characteristics = new List<GattCharacteristic>();

        public DeviceInformation DeviceInfo { get; private set; }

        /// <summary>
        /// Id and Name read through DeviceInfo, so they follow any later Update.
        /// </summary>
        public string Id => DeviceInfo.Id;

        public string Name => DeviceInfo.Name;

        public GattBluetoothLEDevice(DeviceInformation deviceInfo, GattClientContext context)
        {
            DeviceInfo = deviceInfo;
            _context = context;
        }

        public void Update(DeviceInformationUpdate deviceInfoUpdate)
        {
            // Changes the DeviceInformation in place, so the Name in events raised afterwards
            // reflects the update.
            DeviceInfo.Update(deviceInfoUpdate);
        }

        /// <summary>
        /// Succeeds, raising OnClientConnected, when all CHAR_COUNT characteristics are subscribed.
        /// </summary>
        public async Task<bool> Connect()
        {
            try
            {
                _device = await BluetoothLEDevice.FromIdAsync(Id);
                // An Id the stack cannot open gives false without a log entry.
                if (_device == null)
                {
                    return false;
                }
                // Attached before services are fetched, so a Connect that fails later still
                // reports disconnections until Dispose detaches it.
                _device.ConnectionStatusChanged += Device_ConnectionStatusChanged;

                var servicesResult = await _device.GetGattServicesAsync();
                if (servicesResult.Status != GattCommunicationStatus.Success)
                {
                    Logger.Warn($"GattBluetoothLEDevice::Connect, services:{servicesResult.Status}");
                    return false;
                }

                foreach (var service in servicesResult.Services.Where(s => GattServiceUuidHelper.IsAlrolioService(s.Uuid)))
                {
                    _services.Add(service);
                    var characteristicsResult = await service.GetCharacteristicsAsync();
                    foreach (var characteristic in characteristicsResult.Characteristics)
                    {
                        // A characteristic whose write fails is skipped without logging; it shows
                        // only in the count checked below.
                        var status = await characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                        if (status == GattCommunicationStatus.Success)
                        {
                            characteristic.ValueChanged += Characteristic_ValueChanged;
                            _characteristics.Add(characteristic);
                        }
                    }
                }

                // Exact equality: too few or too many subscriptions give false, but those already
                // made stay active until Dispose, and their notifications still reach the context.
                if (_characteristics.Count == GattServiceUuidHelper.CHAR_COUNT)
                {
                    _context.OnClientConnected(this, new BluetoothConnectionEventArgs(new KbBluetoothDevice(Id, Name)));
                    return true;
                }
            }
            catch (Exception ex)
            {
                // An exception from any await ends Connect with false, keeping what was gathered
                // up to that point.
                Logger.Error("GattBluetoothLEDevice::Connect", ex);
            }

            return false;
        }

        private void Characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            CryptographicBuffer.CopyToByteArray(args.CharacteristicValue, out byte[] data);
            // A null or not yet completed message is passed on to no one.
            KbBLEMessage message = BLEMessageBuilder.CreateBLEMessage(data);
            if (message != null && message.IsCompleted)
            {
                _context.OnCharacteristicValueChanged(this, new ValueChangedEventArgs(new KbBluetoothDevice(Id, Name), message));
            }
        }

        private void Device_ConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            // Only Disconnected is reported; other status changes are ignored, so reconnection
            // raises no OnClientConnected from here.
            if (sender.ConnectionStatus == BluetoothConnectionStatus.Disconnected)
            {
                _context.OnClientDisconnected(this, new BluetoothDisconnectionEventArgs(new KbBluetoothDevice(Id, Name)));
            }
        }

        public void Dispose()
        {
            // Handlers are detached before services and device are released; a second call finds
            // empty lists and a null device and does nothing.
            foreach (var characteristic in _characteristics)
            {
                characteristic.ValueChanged -= Characteristic_ValueChanged;
            }
            _characteristics.Clear();

            foreach (var service in _services)
            {
                service.Dispose();
            }
            _services.Clear();

            if (_device != null)
            {
                _device.ConnectionStatusChanged -= Device_ConnectionStatusChanged;
                _device.Dispose();
                _device = null;
            }
        }
    }
}
