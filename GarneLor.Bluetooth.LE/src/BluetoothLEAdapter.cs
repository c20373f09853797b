using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Windows.Foundation;
using Windows.Foundation.Metadata;

namespace GarneLor.Bluetooth.LE
{
    /// <summary>
    /// Bluetooth LE Adapter
    /// </summary>
    internal class BluetoothLEAdapter
    {
        /// <summary>
        /// Flag bits combine in the helper's exit code. The helper's usage and runtime error codes
        /// (0xA001 to 0xA006) and this value carry these bits, so Open and Close report false for
        /// them and when the helper cannot be run.
        /// </summary>
        internal static readonly int Error = 0xA000;
        internal static readonly int Result = 0x0001;
        internal static readonly int State = 0x0002;

        internal static readonly int IsLowEnergySupported = 0x0004;
        internal static readonly int IsPeripheralRoleSupported = 0x0008;
        internal static readonly int IsCentralRoleSupported = 0x0010;

        /// <summary>
        /// An empty value sends only "state", which queries the radio. "1" switches it on and "0"
        /// switches it off.
        /// </summary>
        public static int RunProcess(string value = "")
        {
            try
            {
                // The helper folder is picked by the operating system's bitness, not by this
                // process's bitness.
                string platform = (Environment.Is64BitOperatingSystem ? "x64" : "x86");
                using (Process p = Process.Start(new ProcessStartInfo()
                {
                    FileName = AppDomain.CurrentDomain.BaseDirectory + platform + @"\GarneLor.Bluetooth.Adapter.exe",
                    Arguments = "state " + value,
                    UseShellExecute = false,
                    CreateNoWindow = true,

                    WindowStyle = ProcessWindowStyle.Hidden, //WindowStyle设置为ProcessWindowStyle.Hidden 
                    RedirectStandardOutput = true
                }))
                {
                    p.WaitForExit();

                    Logger.Debug(string.Format("Bluetooth adapater executed, exitCode:{0:X}", p.ExitCode));

                    return p.ExitCode;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            return Error;
        }

        public static bool Open()
        {
            // The Result bit decides success unless the code is an error code. The other flag bits
            // are ignored here.
            if ((RunProcess("1") & (Error | Result)) == Result)
            {
                return true;
            }

            return false;
        }

        public static bool Close()
        {
            if ((RunProcess("0") & (Error | Result)) == Result)
            {
                return true;
            }

            return false;
        }

        public static int GetState()
        {
            return RunProcess();
        }
    }
}
