/*
 * Event data naming the KbBluetoothDevice that a disconnection event concerns, settable after
 * construction.
 */
using System;

namespace GarneLor.Metadata
{
    public class BluetoothDisconnectionEventArgs : EventArgs
    {
        public KbBluetoothDevice Device { get; set; }

        public BluetoothDisconnectionEventArgs(KbBluetoothDevice device)
        {
            Device = device;
        }
    }
}
