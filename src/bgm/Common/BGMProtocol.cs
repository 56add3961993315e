/*
 * Defines the contract that each player-specific lyric reader implements, plus a shared blocking
 * HTTP GET helper. A caller binds an implementation with SetProcess and SetMusicTitle, then polls
 * GetLyricNow. GetLyricNow returns the current line and fills translation and timing through its
 * ref parameters. Implementations raise DefaultVersionHandler to report a player type together
 * with a download link.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace bgm.Common
{
    /// <summary>
    /// Immutable payload that pairs a player type string with a download link.
    /// </summary>
    public class DefaultVersionArgs
    {
        public DefaultVersionArgs(string musicType, string downloadLink)
        {
            MusicType = musicType;
            DownloadLink = downloadLink;
        }

        public string MusicType { get; }
        public string DownloadLink { get; }
    }

    public abstract class BGMProtocol
    {
        public readonly string QueryUrl = "http://down.site.example/bgm/bgmquery.php";

        public abstract bool SetProcess(int processID);
        public abstract bool SetMusicTitle(string title);

        /// <summary>
        /// 获取当前歌词
        /// </summary>
        /// <returns>当前歌词</returns>
        /// <param name="transLyric">翻译歌词</param>
        /// <param name="max">当前歌曲播放最大时间</param>
        /// <param name="now">当前歌曲播放已经过的时间</param>
        public abstract string GetLyricNow(ref string transLyric, ref double max, ref double now);

        /// <summary>
        /// Returns the UTF-8 response body, or an empty string on any exception. That covers a
        /// timeout after the given milliseconds (15000 by default) and error statuses, which
        /// GetResponse throws for.
        /// </summary>
        public static string HttpGetConnectToServer(string serverUrl, string cookie="", int timeout = 15000)
        {
            try
            {
                HttpWebRequest request = WebRequest.Create(serverUrl) as HttpWebRequest;
                request.ContentType = "application/json";
                request.Method = "GET";
                request.Timeout = timeout;

                // The cookie header is sent only when a non-empty cookie string is given.
                if (!string.IsNullOrEmpty(cookie))
                {
                    request.Headers.Add("cookie", cookie);
                }
                    
                // Skips any cache so every call reaches the server.
                request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                request.ServicePoint.Expect100Continue = false;

                using HttpWebResponse hwr = request.GetResponse() as HttpWebResponse;
                using StreamReader reader = new StreamReader(hwr.GetResponseStream(), Encoding.UTF8);
                string data = reader.ReadToEnd();
                hwr.Close();
                reader.Close();
                return data;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }


        public abstract event EventHandler<DefaultVersionArgs> DefaultVersionHandler;
    }
}
