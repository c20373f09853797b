/*
 * Base for a local GATT service that this machine publishes, one characteristic per service, with
 * the two UUIDs fixed by a subclass. Init must run and return true before Start or Stop, since
 * both use the service provider that Init sets. Init builds the characteristic with
 * ServedProperties and wraps it in a KbGattCharacteristic that holds this service. IsPublishing
 * only mirrors the last Start or Stop call, and Context is only stored here.
 */
using System;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace GarneLor.Bluetooth.LE
{
    /// <summary>
    /// A GATT service with one local characteristic, published by its own service provider.
    /// </summary>
    public abstract class GenericGattService
    {
        private readonly Guid _serviceUuid;
        private readonly Guid _characteristicUuid;
        /// <summary>
        /// Null until the first step of Init succeeds.
        /// </summary>
        private GattServiceProvider _serviceProvider;

        /// <summary>
        /// What GenericGattCharacteristic's handlers serve: reads, both kinds of write, and
        /// notifications.
        /// </summary>
        private static readonly GattCharacteristicProperties ServedProperties = GattCharacteristicProperties.Read
            | GattCharacteristicProperties.Write | GattCharacteristicProperties.WriteWithoutResponse | GattCharacteristicProperties.Notify;

        protected GenericGattService(Guid serviceUuid, Guid characteristicUuid)
        {
            _serviceUuid = serviceUuid;
            _characteristicUuid = characteristicUuid;
        }

        public GattServerContext Context { get; set; }

        public GenericGattCharacteristic Characteristic { get; private set; }

        public bool IsPublishing { get; private set; }

        /// <summary>
        /// Creates the service provider and its characteristic; false when either is refused.
        /// </summary>
        public async Task<bool> Init()
        {
            var result = await GattServiceProvider.CreateAsync(_serviceUuid);
            if (result.Error != BluetoothError.Success)
            {
                Logger.Warn(string.Format("GenericGattService::Init, service:{0}, Error:{1}", _serviceUuid, result.Error));
                // _serviceProvider stays null here, which is why Start and Stop need a true from
                // Init first.
                return false;
            }
            _serviceProvider = result.ServiceProvider;

            GattLocalCharacteristic characteristic = null;
            var parameters = new GattLocalCharacteristicParameters() { CharacteristicProperties = ServedProperties };
            // characteristic stays null unless GattServicesHelper.GetCharacteristicsFromResult
            // sets it through the ref.
            GattServicesHelper.GetCharacteristicsFromResult(await _serviceProvider.Service.CreateCharacteristicAsync(_characteristicUuid, parameters), ref characteristic);
            if (characteristic == null)
            {
                // The provider created above is kept even on this path.
                return false;
            }

            Characteristic = new KbGattCharacteristic(characteristic, this);
            return true;
        }

        public void Start()
        {
            // Always both connectable and discoverable.
            _serviceProvider.StartAdvertising(new GattServiceProviderAdvertisingParameters() { IsConnectable = true, IsDiscoverable = true });
            // Set after the call, so if StartAdvertising throws, IsPublishing keeps its old value.
            IsPublishing = true;
        }

        public void Stop()
        {
            _serviceProvider.StopAdvertising();
            IsPublishing = false;
        }
    }

    /// <summary>
    /// Adds nothing to its base; it is the concrete type that Init creates.
    /// </summary>
    public class KbGattCharacteristic : GenericGattCharacteristic
    {
        public KbGattCharacteristic(GattLocalCharacteristic characteristic, GenericGattService service)
            : base(characteristic, service)
        {
        }
    }
}
