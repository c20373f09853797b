/*
 * A mutable Id and Name pair, created anew for each Bluetooth event.
 */
namespace GarneLor.Metadata
{
    public class KbBluetoothDevice
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public KbBluetoothDevice(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
