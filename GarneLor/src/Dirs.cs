/*
 * Central place for the application's on-disk locations and small file-system helpers. Persistent
 * data lives under ROOT in the user's Personal folder, with per-session subfolders built from the
 * DEVICE and DEVICE_IMAGE format templates, while TEMP_DIR and TEMP_LOG_DIR sit under the system
 * temp path. Each helper wraps one System.IO call in a try/catch that hands any exception to
 * Logger.Error and then returns a fallback (an empty list, null, or nothing) instead of throwing,
 * so callers see failure only through those fallbacks and the log. No state is shared beyond the
 * static paths, and no call order is required.
 */
using GarneLor.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GarneLor
{
    /// <summary>
    /// 目录处理工具类
    /// </summary>
    public static class Dirs
    {
        /// <summary>
        /// 客户端
        /// </summary>
        public static readonly string CLIENT_NAME = "client.json";

        /// <summary>
        /// 公式
        /// </summary>
        public static readonly string FORMULA_NAME = "formula.json";

        /// <summary>
        /// 根目录
        /// </summary>
        public static readonly string ROOT = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Alrolio", "Office");

        /// <summary>
        /// 会话目录
        /// </summary>
        public static readonly string DEVICE = ROOT + "\\{0}";

        /// <summary>
        /// 图片目录
        /// </summary>
        public static readonly string DEVICE_IMAGE = ROOT + "\\{0}\\images";

        /// <summary>
        /// 客户端文件
        /// </summary>
        public static readonly string CLIENT_FILE = Path.Combine(ROOT, CLIENT_NAME);

        /// <summary>
        /// 临时目录
        /// </summary>
        public static readonly string TEMP_DIR = Path.Combine(Path.GetTempPath(), "Alrolio", "Office");

        /// <summary>
        /// 临时log目录
        /// </summary>
        public static readonly string TEMP_LOG_DIR = Path.Combine(Path.GetTempPath(), "Alrolio", "Office", "Logs");

        /// <summary>
        /// 获取所有的会话目录
        /// </summary>
        /// <returns></returns>
        public static List<string> GetSessionFolders()
        {
            // Returns full paths of the immediate subdirectories of ROOT only; nested folders such
            // as a session's images folder are not included.
            try
            {
                // 获取所有的设备目录
                return Directory.GetDirectories(ROOT).ToList();
            }
            catch (Exception ex)
            {
                // A missing ROOT (DirectoryNotFoundException) or denied access lands here, so the
                // caller gets an empty list rather than an exception.
                Logger.Error(ex);
            }

            return new List<string>();
        }

        /// <summary>
        /// 删除目录
        /// </summary>
        /// <param name="path"></param>
        /// <param name="recursive"></param>
        public static void DeletePath(string path, bool recursive = true)
        {
            try
            {
                // Checking first makes deleting an absent path a silent no-op instead of a logged
                // DirectoryNotFoundException.
                if (Directory.Exists(path))
                {
                    // With recursive false, a directory that still has contents throws
                    // IOException, which is logged and swallowed below.
                    Directory.Delete(path, recursive);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// 创建路径
        /// </summary>
        /// <param name="path"></param>
        public static void CreatePath(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    // CreateDirectory also creates any missing parent folders, so a path like
                    // ROOT\name\images can be made in one call.
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// 读取文件
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string ReadFile(string file)
        {
            try
            {
                if (File.Exists(file))
                    return File.ReadAllText(file);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            // Null means either the file does not exist or reading failed; an existing empty file
            // returns an empty string, so callers can tell that case apart.
            return null;
        }

        /// <summary>
        /// Delete file
        /// </summary>
        /// <param name="file"></param>
        public static void DeleteFile(string file)
        {
            try
            {
                if (File.Exists(file))
                    File.Delete(file);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Write bytes to file
        /// </summary>
        /// <param name="file"></param>
        /// <param name="bytes"></param>
        public static void WriteFile(string file, byte[] bytes)
        {
            try
            {
                // Null or empty input writes nothing, so an existing file keeps its old contents
                // rather than being truncated.
                if (bytes != null && bytes.Length > 0)
                    File.WriteAllBytes(file, bytes);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Write string to file
        /// </summary>
        /// <param name="file"></param>
        /// <param name="context"></param>
        public static void WriteFile(string file, string context)
        {
            try
            {
                // Same rule as the byte overload: a null or empty string leaves the file
                // untouched; otherwise the whole file is replaced.
                if (!string.IsNullOrEmpty(context))
                    File.WriteAllText(file, context);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Copy file
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        /// <param name="overwrite"></param>
        public static void CopyFile(string sourceFile, string destFile, bool overwrite)
        {
            try
            {
                // A missing source is skipped silently; an existing destination with overwrite
                // false throws IOException, which is logged.
                if (File.Exists(sourceFile))
                    File.Copy(sourceFile, destFile, overwrite);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
