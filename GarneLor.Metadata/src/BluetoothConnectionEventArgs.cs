/*
 * Event data naming the KbBluetoothDevice that a connection event concerns, settable after
 * construction.
 */
using System;

namespace GarneLor.Metadata
{
    public class BluetoothConnectionEventArgs : EventArgs
    {
        public KbBluetoothDevice Device { get; set; }

        public BluetoothConnectionEventArgs(KbBluetoothDevice device)
        {
            Device = device;
        }
    }
}
