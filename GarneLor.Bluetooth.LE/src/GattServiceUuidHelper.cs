/*
 * Defines fixed GUIDs for two GATT services and one characteristic for each, and checks whether a
 * given GUID is one of those two service UUIDs.
 */
using System;

namespace GarneLor.Bluetooth.LE
{
  public class GattServiceUuidHelper
  {
    public static readonly Guid CommandServiceUuid = new Guid("3B582D28-7BA0-46C3-832A-1857FC1DC811");
    public static readonly Guid KeepaliveServiceUuid = new Guid("ADE0EF54-B2BC-475B-8968-71B426CCA0D5");
    public static readonly Guid CommandCharUuid = new Guid("7AD68147-3768-4D1A-9417-F882F46F7686");
    public static readonly Guid KeepaliveCharUuid = new Guid("896115A6-5D46-4E5D-9268-BAF9A061155F");
    public static readonly int CHAR_COUNT = 2;

    /// <summary>
    /// Returns true only for the two service GUIDs, so passing either characteristic GUID returns
    /// false.
    /// </summary>
    public static bool IsAlrolioService(Guid guid)
    {
      if (guid == CommandServiceUuid || guid == KeepaliveServiceUuid)
        return true;
      return false;
    }
  }
}
