/*
 * Wraps two steps of the Windows Bluetooth LE GATT server API: taking a created local
 * characteristic out of its result or logging the error, and packing a byte array into an IBuffer.
 */
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;

namespace GarneLor.Bluetooth.LE
{
  public class GattServicesHelper
  {
    /// <summary>
    /// On any error the ref argument is left unchanged, so a caller that passed null still holds
    /// null afterwards.
    /// </summary>
    public static void GetCharacteristicsFromResult(GattLocalCharacteristicResult result, ref GattLocalCharacteristic characteristics)
    {
      if (result.Error == BluetoothError.Success)
      {
        characteristics = result.Characteristic;
      }
      else
      {
        Logger.Warn(string.Format("GattServicesHelper::GetCharacteristicsFromResult, Error:{0}", result.Error));
      }
    }
    public static IBuffer ConvertValueToBuffer(byte[] bytes)
    {
      DataWriter writer = new DataWriter();
      writer.WriteBytes(bytes);
      return writer.DetachBuffer();
    }
  }
}
