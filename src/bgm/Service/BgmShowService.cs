/*
 * Pushes the current song title and lyric as text to a local HTTP endpoint, choosing the display
 * with two source-type strings. The constructor subscribes to MusicCore's MusicInfoChanged before
 * starting it. OnMusicInfoChanged formats both texts according to the current AppConfig modes and
 * posts each non-empty one. Each post runs as its own fire-and-forget task, so title and lyric
 * requests can arrive in either order, and failures are only logged.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Net.Http;
using System.Text;
using Calabash.Common;
using bgm.Abstract;

namespace bgm.Service
{
    [Inject(LifetimeType.Singleton)]
    public class BgmShowService : IBgmShowService
    {
        private readonly ILogger logger;
        private readonly IAppConfig appConfig;
        private readonly IMusicCore musicCore;
        private HttpClient client;
        private readonly string TITLE_SOURCE_TYPE = "obs-bgm-show-title";
        private readonly string LYRIC_SOURCE_TYPE = "obs-bgm-show-words";
        public BgmShowService(ILoggerProvider loggerProvider, IAppConfig appConfig, IMusicCore musicCore)
        {
            logger = loggerProvider.GetLogger("BGM.ShowService");
            this.appConfig = appConfig;
            this.musicCore = musicCore;
            // Subscribed before the Start call below, so the first polled result already has a
            // handler.
            this.musicCore.MusicInfoChanged += OnMusicInfoChanged;
            client = new HttpClient();
            // The five-second timeout bounds each blocking call in HttpGet and HttpPost.
            client.Timeout = new TimeSpan(0, 0, 5);
            // Queries the client list once; the result is only logged.
            GetClients();
            this.musicCore.Start();
        }

        private void OnMusicInfoChanged(object sender, MusicInfoChagedArgs args)
        {
            string titleText;
            string lyricText;

            // A title equal to the string NULL gets the same prompt texts MusicCore uses when no
            // player is found.
            if (args.Title == "NULL")
            {
                titleText = "请打开支持的播放器, 这里将显示歌名";
                lyricText = "请打开支持的播放器, 这里将显示歌词";
            }
            else
            {
                titleText = GetFormatTitle(args.Title, args.Progress);
                lyricText = GetFormatLyric(args.Lyric, args.Trans);
            }

            SendSongInfoToOBS(titleText, lyricText);
        }

        private string GetFormatTitle(string titleStr, string progressStr)
        {
            string titleText = "";
            // ProgressMode 0 drops the progress suffix. Any other value appends it directly, for
            // example "Song" + "(01:05/03:30)".
            if (appConfig.ProgressMode == 0)
            {
                titleText = titleStr;
            }
            else
            {
                titleText = titleStr + progressStr;
            }
            return titleText;
        }

        private string GetFormatLyric(string lyricStr, string transStr)
        {
            string lyricText = "";
            // Mode 0 gives the lyric alone, 1 joins lyric and translation with a space, and 2 puts
            // the translation on a new line. Any other mode leaves an empty string, which
            // SendSongInfoToOBS skips.
            if (appConfig.TranslationMode == 0)
            {
                lyricText = lyricStr;
            }
            if (appConfig.TranslationMode == 1)
            {
                lyricText = lyricStr + " " + transStr;
            }
            if (appConfig.TranslationMode == 2)
            {
                lyricText = lyricStr + Environment.NewLine + transStr;
            }

            // Trim removes a dangling separator when the translation is empty: mode 1 with "la"
            // and "" gives "la".
            return lyricText.Trim();
        }

        private void SendSongInfoToOBS(string title, string lyric)
        {
            // An empty text is not posted, so nothing is sent to replace the earlier one.
            if (!string.IsNullOrEmpty(title))
            {
                ShowMusicTitle(title);
            }

            if (!string.IsNullOrEmpty(lyric))
            {
                ShowMusicLyric(lyric);
            }
        }

        /// <summary>
        /// 获取OBS Websocket的客户端列表
        /// </summary>
        private void GetClients()
        {
            // Runs on a pool thread so the constructor does not wait on the request.
            Task.Run(() => 
            {
                try
                {
                    string url = "http://localhost:12080/clients";
                    string result = HttpGet(url);
                    logger.Debug("GetClients:" + result);
                }
                catch (Exception ex)
                {
                    logger.Error($"GetClients Exception：{ex.Message}");
                }
            });
        }

        /// <summary>
        /// 显示歌名
        /// </summary>
        /// <param name="titleText"></param>
        public void ShowMusicTitle(string titleText)
        {
           ShowMusicInfo(TITLE_SOURCE_TYPE, titleText);
        }

        /// <summary>
        /// 显示歌词
        /// </summary>
        /// <param name="lyricText"></param>
        public void ShowMusicLyric(string lyricText)
        {
            ShowMusicInfo(LYRIC_SOURCE_TYPE, lyricText);
        }

        private void ShowMusicInfo(string sourceType, string textContent)
        {
            Task.Run(() => 
            {
                try 
                {
                    // The body is {"source_type": ..., "text": ...}, where sourceType selects the
                    // title or the lyric display.
                    Dictionary<string, object> sourceMap = new Dictionary<string, object>() { { "source_type", sourceType}, { "text", textContent} };
                    string jsonText = JsonConvert.SerializeObject(sourceMap);
                    string url = "http://localhost:12080/text";
                    HttpPost(url, jsonText);
                }
                catch (Exception ex)
                {
                    logger.Error($"ShowMusicInfo Exception：{ex.Message}");
                }
            });
        }
        private string HttpGet(string url)
        {
            try
            {
                string error = "";
                // The loop runs once, so there is a single attempt; a non-success status returns a
                // status text after a two-second sleep.
                for (int i = 0; i < 1; i++)
                {
                    var httpResponse = client.GetAsync(url).Result;
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        return httpResponse.Content.ReadAsStringAsync().Result;
                    }
                    else
                    {
                        error = $"StatusCode：{httpResponse.StatusCode}";
                        System.Threading.Thread.Sleep(2000);
                    }
                }
                return error;
            }
            catch (Exception ex)
            {
                // Failures come back as text rather than exceptions, and GetClients only logs that
                // text.
                return "Exception：" + ex.Message;
            }
        }
        private string HttpPost(string url, string paramJson)
        {
            try
            {
                string error = "";
                // Same single-attempt shape as HttpGet. The status text returned on failure is
                // discarded by ShowMusicInfo.
                for (int i = 0; i < 1; i++)
                {
                    StringContent content = new StringContent(paramJson, Encoding.UTF8, "application/json");
                    var httpResponse = client.PostAsync(url, content).Result;
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        return httpResponse.Content.ReadAsStringAsync().Result;
                    }
                    else
                    {
                        error = $"StatusCode：{httpResponse.StatusCode}";
                        System.Threading.Thread.Sleep(2000);
                    }
                }
                return error;
            }
            catch (Exception)
            {
                // Rethrown, so ShowMusicInfo logs the failure.
                throw;
            }
        }
    }
}
