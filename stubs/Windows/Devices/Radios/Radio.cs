// Stand-in for the Windows Runtime radio (Windows.Devices.Radios), a device that is not rebuilt.
// The radio keeps On or Off in a file in the temp folder, so one helper process sees what the
// previous one set; without the file it is Off.
using System.IO;
using Windows.Foundation;

namespace Windows.Devices.Radios
{
    public enum RadioState
    {
        On = 1,
        Off = 2
    }

    public enum RadioAccessStatus
    {
        Allowed = 1
    }

    public sealed class Radio
    {
        private static readonly string StateFile = Path.Combine(Path.GetTempPath(), "GarneLor.Bluetooth.Radio");

        public RadioState State
        {
            get
            {
                return File.Exists(StateFile) && File.ReadAllText(StateFile) == RadioState.On.ToString() ? RadioState.On : RadioState.Off;
            }
        }

        public IAsyncOperation<RadioAccessStatus> SetStateAsync(RadioState value)
        {
            File.WriteAllText(StateFile, value.ToString());
            return new AsyncOperation<RadioAccessStatus>(RadioAccessStatus.Allowed);
        }
    }
}
