using System;
using System.Linq;
using System.Management;

namespace GarneLor.HWR
{
    /// <summary>
    /// 机器信息（WMI），供引擎授权使用。
    /// </summary>
    internal static class Utilities
    {
        /// <summary>
        /// The board's manufacturer and product; the product is the model.
        /// </summary>
        public static Tuple<string, string> GetBoardInfo()
        {
            var values = Query("Win32_BaseBoard", "Manufacturer", "Product");
            return Tuple.Create(values[0], values[1]);
        }

        public static string GetMachineUuid()
        {
            return Query("Win32_ComputerSystemProduct", "UUID")[0];
        }

        /// <summary>
        /// Reads the properties of the first object of a WMI class. Where WMI fails, as it does
        /// under Mono, the failure is logged and the values stay empty.
        /// </summary>
        private static string[] Query(string wmiClass, params string[] properties)
        {
            var values = properties.Select(p => string.Empty).ToArray();
            try
            {
                using (var searcher = new ManagementObjectSearcher(string.Format("SELECT {0} FROM {1}", string.Join(",", properties), wmiClass)))
                using (var results = searcher.Get())
                {
                    var item = results.Cast<ManagementObject>().First();
                    for (int i = 0; i < properties.Length; i++)
                    {
                        values[i] = item[properties[i]]?.ToString() ?? string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return values;
        }
    }
}
