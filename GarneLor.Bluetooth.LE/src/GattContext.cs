/*
 * Reports whether Bluetooth LE can be used and opens or closes the adapter, with
 * BluetoothLEAdapter doing the device work. IsBluetoothAvailable reads one state bitmask and, when
 * it carries the Result bits, refreshes the three support flags from it. The flags keep their
 * previous values when those bits are absent. SetBluetoothStateAsync runs synchronously and
 * returns whatever bool Open or Close gives back.
 */
namespace GarneLor.Bluetooth.LE {
    /// <summary>Bluetooth状態の管理を行うクラスです。</summary>
    public class GattContext {
        /// <summary>BLEをサポートしているかどうかを取得します。</summary>
        public bool IsLowEnergySupported {
            get {
                return this.isLowEnergySupported;
            }
            // The inequality check only skips a redundant write; nothing else happens on change,
            // so this acts as a plain assignment.
            private set {
                if (this.isLowEnergySupported != value) {
                    this.isLowEnergySupported = value;
                }
            }
        }
        /// <summary>ペリフェラルロールをサポートしているかどうかを取得します。</summary>
        public bool IsPeripheralRoleSupported {
            get {
                return this.isPeripheralRoleSupported;
            }
            private set {
                if (this.isPeripheralRoleSupported != value) {
                    this.isPeripheralRoleSupported = value;
                }
            }
        }
        /// <summary>セントラルロールをサポートしているかどうかを取得します。</summary>
        public bool IsCentralRoleSupported {
            get {
                return this.isCentralRoleSupported;
            }
            private set {
                if (this.isCentralRoleSupported != value) {
                    this.isCentralRoleSupported = value;
                }
            }
        }

        /// <summary>Bluetooth使用条件を満たしているかどうかを取得します。</summary>
        public bool IsBluetoothAvailable() {
            // The state is read once so that every flag and the final test come from the same
            // snapshot.
            int stateTmp = BluetoothLEAdapter.GetState();
            // Each test needs all bits of its mask, not just one, and sets its flag or clears it.
            // Without the Result bits no flag is read and the method returns false.
            if ((stateTmp & BluetoothLEAdapter.Result) == BluetoothLEAdapter.Result) {
                this.IsPeripheralRoleSupported = (stateTmp & BluetoothLEAdapter.IsPeripheralRoleSupported) == BluetoothLEAdapter.IsPeripheralRoleSupported;
                this.IsCentralRoleSupported = (stateTmp & BluetoothLEAdapter.IsCentralRoleSupported) == BluetoothLEAdapter.IsCentralRoleSupported;
                this.IsLowEnergySupported = (stateTmp & BluetoothLEAdapter.IsLowEnergySupported) == BluetoothLEAdapter.IsLowEnergySupported;
                // IsLowEnergySupported must be assigned on the line above before this test reads
                // it. Example: a state with the Result and LE bits but not the State bits updates
                // the flags and returns false.
                if (this.IsLowEnergySupported && (stateTmp & BluetoothLEAdapter.State) == BluetoothLEAdapter.State) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Bluetooth状態を設定します。</summary>
        /// <param name="isEnable">状態を示すBoolean</param>
        public bool SetBluetoothStateAsync(bool isEnable) {
            if (isEnable) {
                return BluetoothLEAdapter.Open();
            }
            return BluetoothLEAdapter.Close();
        }

        /// <summary>
        /// All three flags start true, so reading them before a state with the Result bits is seen
        /// gives true.
        /// </summary>
        private bool isLowEnergySupported = true;
        private bool isPeripheralRoleSupported = true;
        private bool isCentralRoleSupported = true;
    }
}
