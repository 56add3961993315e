using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Newtonsoft.Json.Linq;

namespace bgm.Common
{
    /// <summary>
    /// Reads a player's playback state out of its memory. The query server tells, per player
    /// version, the byte pattern that marks the state and the offsets of its fields.
    /// </summary>
    public abstract class PlayerProtocol : BGMProtocol
    {
        /// <summary>
        /// Bytes read for a lyric line: up to 255 UTF-16 characters and the NUL.
        /// </summary>
        private const int TEXT_BUFFER_SIZE = 512;

        private readonly string queryType;
        private readonly string musicType;
        private int processId;
        private bool supported;
        private byte[] pattern;
        private int nowOffset;
        private int maxOffset;
        private int lyricOffset;
        private int transOffset;
        private string musicTitle;
        private PlayerMemory memory;
        private IntPtr address = IntPtr.Zero;

        protected PlayerProtocol(string queryType, string musicType)
        {
            this.queryType = queryType;
            this.musicType = musicType;
        }

        public override event EventHandler<DefaultVersionArgs> DefaultVersionHandler;

        /// <summary>
        /// Asks the query server once per player process whether the player's version is
        /// supported; an unsupported one raises DefaultVersionHandler with the download link. When
        /// the server gives no answer, it is asked again on the next call.
        /// </summary>
        public override bool SetProcess(int processID)
        {
            if (processID == processId)
            {
                return supported;
            }

            musicTitle = null;
            address = IntPtr.Zero;
            string version = Process.GetProcessById(processID).MainModule.FileVersionInfo.FileVersion;
            string answer = HttpGetConnectToServer($"{QueryUrl}?type={queryType}&version={version}");
            if (string.IsNullOrEmpty(answer))
            {
                return false;
            }

            JObject json = JObject.Parse(answer);
            processId = processID;
            memory = new PlayerMemory((uint)processID);
            supported = json["support"].Value<bool>();
            if (supported)
            {
                pattern = Convert.FromHexString(json["pattern"].Value<string>().Replace(" ", ""));
                nowOffset = json["now"].Value<int>();
                maxOffset = json["max"].Value<int>();
                lyricOffset = json["lyric"].Value<int>();
                transOffset = json["trans"].Value<int>();
            }
            else
            {
                DefaultVersionHandler?.Invoke(this, new DefaultVersionArgs(musicType, json["download"].Value<string>()));
            }
            return supported;
        }

        /// <summary>
        /// A new song moves the playback state, so it is looked for again whenever the title
        /// changes. Returns whether it is found.
        /// </summary>
        public override bool SetMusicTitle(string title)
        {
            if (supported && title != musicTitle)
            {
                musicTitle = title;
                address = memory.Find(pattern);
            }
            return address != IntPtr.Zero;
        }

        /// <summary>
        /// Times are the player's doubles in milliseconds. Returns "" and leaves the refs as they
        /// are while the playback state is not found.
        /// </summary>
        public override string GetLyricNow(ref string transLyric, ref double max, ref double now)
        {
            if (address == IntPtr.Zero)
            {
                return "";
            }
            now = memory.GetDouble(address + nowOffset);
            max = memory.GetDouble(address + maxOffset);
            transLyric = ReadText(address + transOffset);
            return ReadText(address + lyricOffset);
        }

        /// <summary>
        /// The NUL-ended UTF-16 text at the address.
        /// </summary>
        private string ReadText(IntPtr textAddress)
        {
            byte[] data = new byte[TEXT_BUFFER_SIZE];
            if (!memory.GetBytes(textAddress, ref data))
            {
                return "";
            }
            string text = Encoding.Unicode.GetString(data);
            int end = text.IndexOf('\0');
            return end >= 0 ? text.Substring(0, end) : text;
        }

        /// <summary>
        /// Looks for a byte pattern in the player's committed memory.
        /// </summary>
        class PlayerMemory : AOBScan
        {
            internal PlayerMemory(uint processId) : base(processId)
            {
            }

            /// <summary>
            /// The address of the first place the pattern stands, IntPtr.Zero when none.
            /// </summary>
            internal IntPtr Find(byte[] pattern)
            {
                MemoryRegion = new List<MEMORY_BASIC_INFORMATION>();
                using (Process process = Process.GetProcessById((int)ProcessID))
                {
                    MemInfo(process);
                    foreach (var region in MemoryRegion)
                    {
                        byte[] buffer = new byte[region.RegionSize];
                        if (ReadProcessMemory(process.Handle, region.BaseAddress, buffer, region.RegionSize, out _))
                        {
                            IntPtr offset = Scan(buffer, pattern);
                            if (offset != new IntPtr(-1))
                            {
                                return region.BaseAddress + (int)offset;
                            }
                        }
                    }
                }
                return IntPtr.Zero;
            }
        }
    }

    public class KugouMusic : PlayerProtocol
    {
        public KugouMusic() : base("kugou", "酷狗音乐")
        {
        }
    }

    public class CloudMusic : PlayerProtocol
    {
        public CloudMusic() : base("cloudmusic", "网易云音乐")
        {
        }
    }

    public class QQMusic : PlayerProtocol
    {
        public QQMusic() : base("qqmusic", "QQ音乐")
        {
        }
    }
}
