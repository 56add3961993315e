using Calabash.Util.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Calabash.App.Common
{
    public static class EnvironmentHelper
    {
        /// <summary>
        /// 这些路径用于加载动态链接库文件
        /// </summary>
        /// <param name="paths"></param>
        public static void AddEnvironmentPaths(IEnumerable<string> paths)
        {
            // Keeps the existing PATH and appends the new folders after it, so folders already on
            // PATH are still searched first.
            string[] old_path = new string[] { Environment.GetEnvironmentVariable("PATH") ?? string.Empty };
            string updated_path = string.Join(Path.PathSeparator.ToString(), old_path.Concat(paths));
            Environment.SetEnvironmentVariable("PATH", updated_path);
        }

        /// <summary>
        /// 获取当前应用进程的可执行文件的路径
        /// </summary>
        /// <returns></returns>
        public static string GetExeFileName()
        {
            // Buffer size is in bytes, while the call takes a length in characters, so it is
            // given half the size: a path of up to 1024 UTF-16 characters fits.
            const int MaximumPath = 2048;
            IntPtr pExeFileName = Marshal.AllocHGlobal(MaximumPath);
            try
            {
                if (Win32Helper.GetModuleFileNameW(IntPtr.Zero, pExeFileName, MaximumPath / sizeof(char)) > 0)
                {
                    return Marshal.PtrToStringAuto(pExeFileName);
                }

                throw new System.Exception("Can not Get Exe file name");
            }
            finally
            {
                Marshal.FreeHGlobal(pExeFileName);
            }
        }
    }
}
