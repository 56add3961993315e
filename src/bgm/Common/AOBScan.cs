/*
 * Reads raw values from another process's memory and searches byte arrays for a pattern. Each
 * reader method reopens the process from the stored id on every call and decodes the bytes
 * little-endian. A reader returns 0 or false when the process id is 0 or the read fails. MemInfo
 * walks the target's address space region by region into MemoryRegion. Scan works only on an array
 * in this process, so memory has to be read out, for example with GetBytes, before it can be
 * searched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace bgm.Common
{
    public class AOBScan
    {
        //进程id
        protected UInt32 ProcessID;

        /// <summary>
        /// Receives one region's description from VirtualQueryEx, so the field order and types set
        /// the layout the native call writes into.
        /// </summary>
        protected struct MEMORY_BASIC_INFORMATION
        {
            public IntPtr BaseAddress;
            public IntPtr AllocationBase;
            public uint AllocationProtect;
            public uint RegionSize;
            public uint State;
            public uint Protect;
            public uint Type;
        }

        [DllImport("kernel32.dll")]
        protected static extern bool ReadProcessMemory(
            IntPtr hProcess,
            IntPtr lpBaseAddress,
            byte[] buffer,
            uint size,
            out int lpNumberOfBytesRead
        );

        [DllImport("kernel32.dll")]
        protected static extern int VirtualQueryEx(
            IntPtr hProcess,
            IntPtr lpAddress,
            out MEMORY_BASIC_INFORMATION lpBuffer,
            int dwLength
        );

        IntPtr handle = IntPtr.Zero;

        public AOBScan(UInt32 ProcessID)
        {
            this.ProcessID = ProcessID;
        }

        ///内存区域列表
        protected List<MEMORY_BASIC_INFORMATION> MemoryRegion { get; set; }

        //获取一个进程的内存块基址
        protected void MemInfo(Process process)
        {
            // Starts at address zero and steps past each returned region, visiting regions in
            // ascending order until VirtualQueryEx returns 0.
            IntPtr address = IntPtr.Zero;
            while (true)
            {
                MEMORY_BASIC_INFORMATION info = new MEMORY_BASIC_INFORMATION();
                if (VirtualQueryEx(process.Handle, address, out info,
                    Marshal.SizeOf(info)) == 0)
                {
                    break;
                }
                // A region that fails this test is not added, but the loop still steps over it.
                if ((info.State & 0x00001000) != 0 && (info.Protect & 0x00000100) == 0)
                {
                    MemoryRegion.Add(info);
                }
                // The next query address is base plus size; for example, base 0x10000 with size
                // 0x2000 moves to 0x12000.
                address = new IntPtr(info.BaseAddress.ToInt32() + (int)info.RegionSize);
            }
        }

        // Get内存: the index of the first match, -1 when there is none.
        protected IntPtr Scan(byte[] sIn, byte[] sFor)
        {
            // Horspool bad-character table: for each byte value, the distance the window shifts
            // when that byte sits under the pattern's last position. Bytes absent from the pattern
            // shift by the full pattern length.
            int[] bmBadCharacter = new int[256];

            int sForEnd = sFor.Length - 1;
            for (int i = 0; i < 256; i++)
            {
                bmBadCharacter[i] = sFor.Length;
            }

            // The last pattern byte is left out. A later occurrence overwrites an earlier one, so
            // the smallest shift wins. For pattern AA BB AA the table gives AA→2, BB→1, and every
            // other byte 3.
            for (int i = 0; i < sForEnd; i++)
            {
                bmBadCharacter[sFor[i]] = sForEnd - i;
            }

            int index = 0;

            // The window start never exceeds sIn.Length - sFor.Length, so the comparison cannot
            // read past the end of sIn.
            while (index <= (sIn.Length - sFor.Length))
            {
                // Compares right to left. Reaching i == 0 means a full match, returned as an
                // offset into sIn, not a memory address.
                for (int i = sForEnd; sIn[index + i] == sFor[i]; i--)
                {
                    if (i == 0)
                    {
                        return new IntPtr(index);
                    }
                }

                // Shifts by the table entry for the input byte under the last pattern position;
                // with pattern AA BB AA, a BB there moves the window by 1.
                index += bmBadCharacter[sIn[index + sForEnd]];
            }

            return new IntPtr(-1);
        }

        /// <summary>
        /// 获取Int16位地址数据并且返回。
        /// </summary>
        /// <param name="address">要读取的地址。</param>
        /// <returns>返回指针指向的数据。</returns>
        public int GetInt(IntPtr address)
        {
            using Process process = Process.GetProcessById((int)ProcessID);
            if (process.Id == 0) { return 0; }
            byte[] buffer = new byte[2];
            int Data = 0;
            if (ReadProcessMemory(process.Handle, address, buffer, (uint)buffer.Length, out _))
            {
                // Little-endian unsigned 16-bit value: bytes 34 12 give 0x1234 (4660), so the
                // range is 0 to 65535.
                Data = buffer[0] + buffer[1] * 0x100;//低到高
            }

            return Data;
        }

        /// <summary>
        /// 获取读取一个长整型，与int类型有些区分
        /// </summary>
        /// <returns>The long.</returns>
        /// <param name="address">Address.</param>
        public int GetLong(IntPtr address)
        {

            using Process process = Process.GetProcessById((int)ProcessID);
            if (process.Id == 0) { return 0; }
            byte[] buffer = new byte[4];
            int Data = 0;

            // Four bytes are assembled little-endian into an int. When buffer[3] is 0x80 or more,
            // the sum passes int.MaxValue and, in an unchecked context, wraps negative, so FF FF
            // FF FF gives -1.
            if (ReadProcessMemory(process.Handle, address, buffer, (uint)buffer.Length, out _))
            {

                //i4 * 256 * 256 * 256 + i3 * 256 * 256 + i2 * 256 + i1
                Data = buffer[0] + buffer[1] * 0x100 + buffer[2] * 0x100 * 0x100 + buffer[3] * 0x100 * 0x100 * 0x100;//低到高
            }
            return Data;
        }
        /// <summary>
        /// 获取Double位地址数据并且返回。
        /// </summary>
        /// <param name="address">要读取的地址。</param>
        /// <returns>返回指针指向的数据。</returns>
        public Double GetDouble(IntPtr address)
        {
            using Process process = Process.GetProcessById((int)ProcessID);
            if (process.Id == 0) { return 0.0d; }
            Double Data = 0;
            byte[] buffer = new byte[8];
            if (ReadProcessMemory(process.Handle, address, buffer, (uint)buffer.Length, out _))
            {
                // BitConverter reads the eight bytes in this machine's byte order.
                Data = BitConverter.ToDouble(buffer, 0);
            }
            return Data;
        }
        /// <summary>
        /// 获取Bytes
        /// </summary>
        /// <returns><c>true</c>, if bytes was gotten, <c>false</c> otherwise.</returns>
        /// <param name="address">Address.</param>
        /// <param name="data">Data.</param>
        public bool GetBytes(IntPtr address, ref byte[] data)
        {
            using Process process = Process.GetProcessById((int)ProcessID);
            if (process.Id == 0)
                return false;
            // Reads exactly data.Length bytes into the caller's array; the result reflects only
            // whether the native read reported success.
            if (ReadProcessMemory(process.Handle, address, data, (uint)data.Length, out _))
            {
                return true;
            }
            return false;
        }
    }
}
