/*
 * Event data carrying the KbBluetoothDevice that a device event refers to, settable after
 * construction.
 */
using System;

namespace GarneLor.Metadata
{
    public class BluetoothDeviceEventArgs : EventArgs
    {
        public KbBluetoothDevice Device { get; set; }

        public BluetoothDeviceEventArgs(KbBluetoothDevice device)
        {
            Device = device;
        }
    }
}
