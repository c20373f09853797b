// Stand-in for the Windows Runtime Bluetooth adapter (Windows.Devices.Bluetooth), a device that is
// not rebuilt: one low-energy adapter that supports both roles and has one radio.
using Windows.Devices.Radios;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth
{
    public sealed class BluetoothAdapter
    {
        public bool IsLowEnergySupported => true;

        public bool IsPeripheralRoleSupported => true;

        public bool IsCentralRoleSupported => true;

        public static IAsyncOperation<BluetoothAdapter> GetDefaultAsync()
        {
            return new AsyncOperation<BluetoothAdapter>(new BluetoothAdapter());
        }

        public IAsyncOperation<Radio> GetRadioAsync()
        {
            return new AsyncOperation<Radio>(new Radio());
        }
    }
}
