/*
 * Reports or sets the state of the default Bluetooth adapter's radio through the process exit
 * code. With the single argument "state", it returns bit flags for LE, peripheral and central
 * support, radio presence and radio on. With "state N", it switches the radio on when N is 1 and
 * off otherwise. Each WinRT async call is blocked on with AsTask().Result, and any usage error or
 * exception maps to a distinct 0xA00x code.
 */
using Windows.Devices.Bluetooth;
using Windows.Devices.Radios;
using System;

namespace GarneLor.Bluetooth.Adapter
{
  class Program
  {
    /// <summary>
    /// Flags ORed into the exit code. In query mode, Result means a radio was obtained and State
    /// means it is on. In set mode, Result means the change was allowed.
    /// </summary>
    internal static readonly int Result = 0x00000001;
    internal static readonly int State = 0x00000002;
    internal static readonly int IsLowEnergySupported = 0x00000004;
    internal static readonly int IsPeripheralRoleSupported = 0x00000008;
    internal static readonly int IsCentralRoleSupported = 0x00000010;

    static int Main(string[] args)
    {
      int result;

      // The 0xA00x error codes never collide with flag combinations, which stay below 0x20.
      if (args == null || args.Length == 0)
        return 0xA001;

      else if (args.Length == 1 && string.Compare("state", args[0], true) == 0)
      {
        result = 0x0000;
        try
        {
          // A null adapter leaves result at 0. An exception from the blocked call is caught below
          // as 0xA003.
          BluetoothAdapter adapter = BluetoothAdapter.GetDefaultAsync().AsTask().Result;

          if (adapter != null)
          {
            if (adapter.IsLowEnergySupported)
              result |= IsLowEnergySupported;

            if (adapter.IsPeripheralRoleSupported)
              result |= IsPeripheralRoleSupported;

            if (adapter.IsCentralRoleSupported)
              result |= IsCentralRoleSupported;

            // Example: LE and central support with the radio on gives 0x04|0x10|0x01|0x02 = 0x17.
            if(adapter.IsLowEnergySupported)
            {
              try
              {
                Radio bluetoothRadio = adapter.GetRadioAsync().AsTask().Result;

                if (bluetoothRadio != null)
                {
                  result |= Result;

                  if (bluetoothRadio.State == RadioState.On)
                    result |= State;
                }
              }
              catch (Exception)
              {
                // Returning here keeps radio failures (0xA002) apart from adapter failures
                // (0xA003).
                return 0xA002;
              }
            }
          }
        }
        catch (Exception)
        {
          return 0xA003;
        }
      }
      else if (args.Length == 2 && string.Compare("state", args[0], true) == 0)
      {
        result = 0x0000;

        try
        {
          int state;

          // The parse result is ignored, so non-numeric input leaves state 0, and anything but "1"
          // requests Off.
          int.TryParse(args[1], out state);

          BluetoothAdapter adapter = BluetoothAdapter.GetDefaultAsync().AsTask().Result;

          if (adapter != null)
          {
            try
            {
              Radio bluetoothRadio = adapter.GetRadioAsync().AsTask().Result;

              if (bluetoothRadio != null)
              {
                // Any access status other than Allowed leaves the exit code 0.
                if(bluetoothRadio.SetStateAsync(state == 1 ? RadioState.On : RadioState.Off).AsTask().Result == RadioAccessStatus.Allowed)
                  result |= Result;
              }
            }
            catch (Exception)
            {
              return 0xA004;
            }
          }
        }
        catch (Exception)
        {
          return 0xA005;
        }
      }
      else
        return 0xA006;

      return result;
    }
  }
}
