/*
 * Polls for a music player every 500 ms and raises MusicInfoChanged with the title, lyric,
 * translation and progress. Start runs an endless background loop that calls GetMusic. GetMusic
 * finds the player window through PlayerFind, picks or keeps a BGMProtocol reader by player type,
 * and asks it for the current lyric. The player and bgm fields are shared with CheckCurrentMusic,
 * which reads the same state on demand and publishes a CurrentMusicInfo message instead of raising
 * the event.
 */
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Calabash.Common;
using bgm.Abstract;
using bgm.Common;

namespace bgm.Service
{
    [Inject(LifetimeType.Singleton)]
    public class MusicCore : IMusicCore
    {
        private readonly ILogger logger;
        private readonly IMessageBus messageBus;
        /// <summary>
        /// Replaced only when the detected type needs a different class, so the same instance is
        /// reused across polls.
        /// </summary>
        private BGMProtocol bgm;
        private PlayerFind player;
        [DllImport("user32", EntryPoint = "GetWindowThreadProcessId")]
        private static extern int GetWindowThreadProcessId(IntPtr hwnd, out int pid);
        /// <summary>
        /// Player types already announced, so each type's DefaultVersionInfo is published at most
        /// once per MusicCore.
        /// </summary>
        private List<string> musicTypeList = new List<string>();

        public MusicCore(ILoggerProvider loggerProvider, IMessageBus messageBus)
        {
            logger = loggerProvider.GetLogger("BGM.MusicCore");
            this.messageBus = messageBus;
        }

        public void Start()
        {
            logger.Debug("MusicCore Start");
            Task.Run(() => 
            {
                // Never exits; an exception in one poll is logged and polling resumes after the
                // sleep.
                while (true)
                {
                    try
                    {
                        string _titleString = "";
                        string _lyricString = "";
                        string _transString = "";
                        string _progress = "";

                        GetMusic(ref _titleString, ref _lyricString, ref _transString, ref _progress);

                        // An empty title, from an early return in GetMusic or from the player
                        // itself, is replaced by prompt texts and clears the other fields.
                        if (string.IsNullOrEmpty(_titleString))
                        {
                           _titleString = "请打开支持的播放器, 这里将显示歌名";
                           _lyricString = "请打开支持的播放器, 这里将显示歌词";
                           _transString = "";
                           _progress = "";
                        }

                        if(MusicInfoChanged != null)
                        {
                            MusicInfoChanged(this,  new MusicInfoChagedArgs( _titleString, _lyricString, _transString, _progress));
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error($"MusicCore Start Exception：{ex.Message}");
                    }

                    Thread.Sleep(500);
                }
            });
        }

        private void GetMusic(ref string titleString, ref string lyricString, ref string transString, ref string progress)
        {
            if(player == null)
            {
                player = new PlayerFind();
            }
            
            IntPtr hwnd = player.FindHandle();
            // With no player window found, all four outputs stay empty.
            if (hwnd == IntPtr.Zero)
            {
                return;
            }
            int pid = 0;
            GetWindowThreadProcessId(hwnd, out pid);
            string musicType = player.GetMusicType();
            string title = player.FindTitle(hwnd);

            // Any other non-empty type leaves bgm unchanged, so the previous reader, if any, is
            // still used below.
            switch (musicType)
            {
                case "酷狗音乐":
                    if (bgm == null || !(bgm is KugouMusic))
                    {
                        bgm = new KugouMusic();
                        bgm.DefaultVersionHandler += OnDefaultVersionHandler;
                    }
                    break;
                case "网易云音乐":
                    if (bgm == null || !(bgm is CloudMusic))
                    {
                        bgm = new CloudMusic();
                        bgm.DefaultVersionHandler += OnDefaultVersionHandler;
                    }
                    break;
                case "QQ音乐":
                    if (!(bgm is QQMusic))
                    {
                        bgm = new QQMusic();
                        bgm.DefaultVersionHandler += OnDefaultVersionHandler;
                    }
                    break;
            }

            // Checked after the switch: an empty type returns with the outputs left empty.
            if(string.IsNullOrEmpty(musicType))
            {
                return;
            }

            // With no reader, only the window title is reported, without lyric or progress.
            if (bgm == null)
            {
                titleString = title;
                return;
            }

            // Process and title are handed to the reader on every poll, before the lyric is read.
            bgm.SetProcess(pid);
            bgm.SetMusicTitle(title);

            // -1 marks unknown timing; if the reader leaves either value at -1, GetFormatTime
            // returns an empty progress.
            double max = -1;
            double now = -1;
            string transLyric = "";

            string lyric = bgm.GetLyricNow(ref transLyric, ref max, ref now);


            logger.Debug($"musicType:{musicType} ---- title:{title} ---- lyric:{lyric} ---- trans:{transLyric}");

            titleString = title;
            lyricString = lyric;
            transString = transLyric;


            progress = GetFormatTime(max, now);
        }

        private void OnDefaultVersionHandler(object sender, DefaultVersionArgs e)
        {
            // Only the first notice for each player type goes on; later ones for the same type are
            // dropped.
            if (!musicTypeList.Contains(e.MusicType))
            {
                musicTypeList.Add(e.MusicType);

                Task.Run(() =>
                {
                    //延时5秒再通知
                    Thread.Sleep(5000);
                    messageBus.Publish(new DefaultVersionInfo(e.MusicType, e.DownloadLink));
                });
            }
        }

        public void CheckCurrentMusic()
        {
            try
            {
                if (player == null)
                {
                    player = new PlayerFind();
                }

                string playerType = player.GetMusicType();
                // Uses the parameterless FindTitle and does not call SetProcess or SetMusicTitle,
                // so the lyric comes from whatever the polling loop last set on bgm.
                string title = player.FindTitle();

                if (string.IsNullOrEmpty(playerType))
                {
                    PublishCurrentMusicInfo("", "", "", "","");
                }
                else
                {
                    if (bgm == null)
                    {
                        PublishCurrentMusicInfo(playerType, title, "", "","");
                        return;
                    }

                    // Starts at 0 rather than -1: a max of 0 still gives no progress, while now 0
                    // with a positive max shows 00:00.
                    double max = 0;
                    double now = 0;
                    string transLyric = "";
                    string lyric = bgm.GetLyricNow(ref transLyric, ref max, ref now);
                    string progress = GetFormatTime(max, now);
                    PublishCurrentMusicInfo(playerType, title, lyric, transLyric, progress);
                }
            }
            catch (Exception ex)
            {
                logger.Error($"MusicCore CheckCurrentMusic Exception：{ex.Message}");
                PublishCurrentMusicInfo("", "", "", "", "");
            }
        }

        private void PublishCurrentMusicInfo(string playerType, string title, string lyric, string trans, string progress)
        {
            // Published on a pool thread, so the caller returns without waiting for Publish.
            Task.Run(() => 
            {
                messageBus.Publish(new CurrentMusicInfo(playerType, title, lyric, trans, progress));
            });
        }

        private string GetFormatTime(double max, double now)
        { 
             // A zero or negative length, or a negative position, gives no progress text.
             if(max <= 0 || now < 0)
             {
                return "";
             }

            // Inputs are milliseconds. For example, max 215000 and now 65500 become 215 s and 65.5
            // s, cut to whole seconds, and print as (01:05/03:35).
            max = max/1000;
            now = now/1000;

            int maxMinutes = 0;
            int maxSeconds = 0;
            int nowMinutes = 0;
            int nowSeconds = 0;

            maxMinutes = (int)max/60;
            maxSeconds = (int)max%60;
            nowMinutes = (int)now/60;
            nowSeconds = (int)now%60;
            // Minutes are not capped at 59, so 75 minutes prints as 75:00.
            return string.Format("({0:00}:{1:00}/{2:00}:{3:00})", nowMinutes, nowSeconds, maxMinutes, maxSeconds);
        }

        public event EventHandler<MusicInfoChagedArgs> MusicInfoChanged;
    }
}
