/*
 * Runs the adapter helper executable and checks the exit statuses it returns. Each state test
 * first sets the radio with "state 1" or "state 0", which answers 0x01, then reads it back with a
 * bare "state". Usage errors give codes above 255, so those tests invoke the entry point in this
 * process instead of a child process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace GarneLor.Tests
{
    public class AdapterTests
    {
        private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GarneLor.Bluetooth.Adapter.exe");

        // Runs the helper as its users do; Linux keeps the low 8 bits of the exit status.
        internal static int Run(string arguments)
        {
            var p = Process.Start(new ProcessStartInfo(Exe, arguments) { UseShellExecute = false });
            p.WaitForExit();
            return p.ExitCode;
        }

        // The full exit code, through the exe's entry point.
        private static int Main(params string[] args)
        {
            // Invoke returns the boxed int that the helper's entry point returns, so codes such as
            // 0xA001 that do not fit in 8 bits arrive whole.
            return (int)Assembly.LoadFrom(Exe).EntryPoint.Invoke(null, new object[] { args });
        }

        [Fact]
        public void StateOnReportsRadioFoundAndOnWithAllRoles()
        {
            Assert.Equal(0x01, Run("state 1"));
            Assert.Equal(0x1F, Run("state"));
        }

        [Fact]
        public void StateOffLeavesRadioFoundButOff()
        {
            Assert.Equal(0x01, Run("state 0"));
            // 0x1F and 0x1D differ only in bit 0x02, the bit that the test names tie to the radio
            // being on.
            Assert.Equal(0x1D, Run("state"));
        }

        [Fact]
        public void UsageErrorsGiveTheirCodes()
        {
            Assert.Equal(0xA001, Main());
            Assert.Equal(0xA006, Main("state", "1", "x"));
            Assert.Equal(0xA006, Main("radio"));
        }
    }
}
