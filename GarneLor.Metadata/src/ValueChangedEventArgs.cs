/*
 * Event data pairing a parsed KbBLEMessage with the KbBluetoothDevice it relates to; both
 * properties stay settable.
 */
using System;

namespace GarneLor.Metadata
{
    public class ValueChangedEventArgs : EventArgs
    {
        public KbBluetoothDevice Device { get; set; }

        public KbBLEMessage Message { get; set; }

        public ValueChangedEventArgs(KbBluetoothDevice device, KbBLEMessage message)
        {
            Device = device;
            Message = message;
        }
    }
}
