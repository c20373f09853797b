/*
 * Two concrete services that pair GattServiceUuidHelper's command and keepalive UUIDs with
 * GenericGattService, each publishing one characteristic.
 */
namespace GarneLor.Bluetooth.LE
{
    public class KbCommandGattService : GenericGattService
    {
        public KbCommandGattService()
            : base(GattServiceUuidHelper.CommandServiceUuid, GattServiceUuidHelper.CommandCharUuid)
        {
        }
    }

    public class KbKeepaliveGattService : GenericGattService
    {
        public KbKeepaliveGattService()
            : base(GattServiceUuidHelper.KeepaliveServiceUuid, GattServiceUuidHelper.KeepaliveCharUuid)
        {
        }
    }
}
