/*
 * Event data for a changed characteristic value: either constructor sets Value once, and the
 * second constructor also records DeviceId, which stays settable afterwards.
 */
namespace GarneLor.Metadata
{
    public class GattCharacteristicValueChangedEventArgs : System.EventArgs
    {
        public GattCharacteristicValueChangedEventArgs(byte[] newValue) => this.Value = newValue;

        public GattCharacteristicValueChangedEventArgs(byte[] newValue, string deviceId)
            : this(newValue)
        {
            this.DeviceId = deviceId;
        }

        public byte[] Value { get; private set; }

        public string DeviceId { get; set; }
    }
}
