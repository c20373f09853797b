namespace GarneLor.Bluetooth.LE
{
    public class KbCommandGattService : GenericGattService
    {
        public KbCommandGattService()
            : base(GattServiceUuidHelper.CommandServiceUuid, GattServiceUuidHelper.CommandCharUuid, ServedProperties)
        {
        }
    }

    public class KbKeepaliveGattService : GenericGattService
    {
        public KbKeepaliveGattService()
            : base(GattServiceUuidHelper.KeepaliveServiceUuid, GattServiceUuidHelper.KeepaliveCharUuid, ServedProperties)
        {
        }
    }
}
