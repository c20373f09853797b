/*
 * Static helpers shared by the rest of the code: version lookups through reflection on the calling
 * assembly, an enum extension that reads DescriptionAttribute, an operating-system string from
 * WMI, and byte-array and stream utilities. The version and WMI helpers catch exceptions, log them
 * through Logger.Error and return a fallback; the byte helpers let errors from Array.Copy, Convert
 * and the stream reach the caller. The methods share no state.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace GarneLor.Utilities
{
    public static class Common
    {

        /// <summary>
        /// 获取版本号
        /// </summary>
        /// <returns></returns>
        public static Version GetVersion()
        {
            try
            {
                // GetCallingAssembly names the assembly of the method that called GetVersion, not
                // necessarily this one; null is returned only if reflection throws.
                return Assembly.GetCallingAssembly().GetName().Version;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// 获取自定义版本号
        /// </summary>
        /// <returns></returns>
        public static string GetRevision()
        {
            try
            {
                // 获取程序集
                Assembly assembly = Assembly.GetCallingAssembly();
                if (assembly != null)
                {
                    // 获取程序集特性
                    object[] objs = assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
                    if (objs.Length > 0)
                    {
                        // 获取自定义版本
                        AssemblyInformationalVersionAttribute ainfo = objs[0] as AssemblyInformationalVersionAttribute;
                        if (ainfo != null)
                        {
                            // For this assembly the attribute carries
                            // RevisionClass.FullVersionInfo; an assembly without the attribute
                            // falls through to the empty string.
                            return ainfo.InformationalVersion;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return "";
        }

        /// <summary>
        /// 枚举扩展,获取枚举的Description内容
        /// </summary>
        /// <param name="valEnum"></param>
        /// <returns></returns>
        public static string GetDescription(this System.Enum valEnum)
        {
            // Looks up the field whose name equals ToString(); a combined flags value such as "A,
            // B" matches no member, so that text itself is returned.
            MemberInfo[] memInfos = valEnum.GetType().GetMember(valEnum.ToString());
            if (null != memInfos && memInfos.Length > 0)
            {
                object[] attrs = memInfos[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (null != attrs && attrs.Length > 0)
                {
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }
            return valEnum.ToString();
        }

        /// <summary>
        /// 获取操作系统信息
        /// </summary>
        /// <returns></returns>
        public static string GetOperatingSystemInfo()
        {
            string ProductName = string.Empty;
            string Version = string.Empty;
            try
            {
                using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                using (var moc = searcher.Get())
                {
                    var items = moc.Cast<System.Management.ManagementObject>();
                    var item = items.FirstOrDefault();

                    // If the query yields no row, item is null and the resulting
                    // NullReferenceException is caught like any other failure.
                    ProductName = item.Properties["Caption"].Value.ToString();
                    Version = item.Properties["Version"].Value.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            // e.g. Caption "X" and Version "10.0" give "X(10.0)"; after a failure the unset parts
            // stay empty, down to just "()".
            return ProductName + "(" + Version + ")";
        }

        /// <summary>
        /// 连接字节数组
        /// </summary>
        /// <param name="head"></param>
        /// <param name="tail"></param>
        /// <returns></returns>
        public static byte[] AppendBytes(this byte[] head, byte[] tail)
        {
            // e.g. {1,2} and {3} give {1,2,3}: head fills the front and tail starts at index
            // head.Length.
            byte[] ret = new byte[head.Length + tail.Length];

            Array.Copy(head, 0, ret, 0, head.Length);
            Array.Copy(tail, 0, ret, head.Length, tail.Length);

            return ret;
        }

        /// <summary>
        /// 获取指定的字节数组
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static byte[] GetRange(byte[] bytes, int length)
        {
            byte[] tmp = new byte[length];

            // Copies the first length bytes; a length larger than bytes.Length makes Array.Copy
            // throw ArgumentException.
            Array.Copy(bytes, 0, tmp, 0, length);

            return tmp;
        }

        /// <summary>
        /// 获取指定位置的字节数组
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static byte[] GetRangeWithStart(this byte[] bytes, int start)
        {
            // e.g. 5 bytes with start 2 yields indices 2..4 (3 bytes); start equal to the length
            // yields an empty array.
            int length = bytes.Length - start;
            byte[] tmp = new byte[length];

            Array.Copy(bytes, start, tmp, 0, length);

            return tmp;
        }

        /// <summary>
        /// 将字符串转换成bytes
        /// </summary>
        /// <param name="addr"></param>
        /// <returns></returns>
        public static byte[] AddressToBytes(string addr)
        {
            if ((addr.Length % 2) != 0)
            {
                throw new ArgumentException("addr");
            }

            byte[] returnBytes = new byte[addr.Length / 2];

            int k = 0;
            for (int i = 0; i < addr.Length; i++)
            {
                // ++i moves to the second character of the pair and the loop's own i++ then steps
                // past it, so each pass consumes two hex digits: "0A1F" gives {0x0A, 0x1F}; a
                // non-hex character makes Convert.ToByte throw FormatException.
                returnBytes[k] = Convert.ToByte(String.Format("{0}{1}", addr[i], addr[++i]), 16);
                k++;
            }

            return returnBytes;
        }

        /// <summary>
        /// 将bytes转换成length 和 stream
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <param name="contentLength"></param>
        /// <param name="stream"></param>
        public static void BytesToStream(byte[] data, int start, out int contentLength, out Stream stream)
        {
            contentLength = 0;
            // Null or empty data leaves these defaults: length 0 and an empty readable stream.
            stream = new MemoryStream(new byte[0]);

            if (data != null && data.Length > 0)
            {
                contentLength = data.Length - start;
                // The stream is rewound after writing so a reader starts at data[start]; e.g. 10
                // bytes with start 4 give contentLength 6.
                stream = new MemoryStream();
                // 写入流
                stream.Write(data, start, contentLength);
                // 重置起始位置
                stream.Seek(0, SeekOrigin.Begin);
            }
        }
    }
}
