using bgm.Abstract;
using bgm.Common;
using bgm.Service;
using Calabash.App.Common;
using Calabash.Common;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace bgm.Tests
{
    static class TestLogging
    {
        /// <summary>
        /// The Guid gives each test run its own temporary data folder for logs.
        /// </summary>
        internal static readonly ILoggerProvider Provider = new LoggerProvider(new AppConfigure(0, Path.Combine(Path.GetTempPath(), "bgm-tests-" + Guid.NewGuid().ToString("N"))));

        /// <summary>
        /// AppConfig keeps its settings in config.json beside the running assembly.
        /// </summary>
        internal static readonly string ConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");
    }

    public class AobScanTests
    {
        /// <summary>
        /// The test works with a byte array and a pattern, and reads the found position as a long
        /// through ToInt64.
        /// </summary>
        class ByteScan : AOBScan
        {
            public ByteScan() : base(0)
            {
            }

            public long Find(byte[] data, byte[] pattern) => Scan(data, pattern).ToInt64();
        }

        [Fact]
        public void Scan_GivesTheIndexOfThePattern_AndMinusOneWhenAbsent()
        {
            var scan = new ByteScan();
            // The data holds AA BB at index 1, but it is followed by 02, so that is not a match.
            // The first full match starts at index 4. The AA BB at the end is too short to match.
            byte[] pattern = { 0xAA, 0xBB, 0xAA };
            byte[] data = { 0x01, 0xAA, 0xBB, 0x02, 0xAA, 0xBB, 0xAA, 0x03, 0xAA, 0xBB };

            Assert.Equal(4, scan.Find(data, pattern));
            // A match that ends on the last byte of the data still counts: here it starts at index
            // 7.
            Assert.Equal(7, scan.Find(new byte[] { 1, 2, 3, 4, 5, 6, 7, 0xAA, 0xBB, 0xAA }, pattern));
            Assert.Equal(-1, scan.Find(new byte[] { 1, 2, 3, 4, 5 }, pattern));
            Assert.Equal(0, scan.Find(new byte[] { 0xAA, 0xBB, 0xAA, 1 }, pattern));
        }
    }

    public class AppConfigTests
    {
        public AppConfigTests()
        {
            // xUnit builds a new instance for every test, so each test starts without a
            // config.json.
            File.Delete(TestLogging.ConfigFile);
        }

        [Fact]
        public void WithoutAFile_TheDefaultsHold()
        {
            var config = new AppConfig(TestLogging.Provider);

            // With no file, the defaults are TranslationMode 0, ProgressMode 1 and IsConfigured
            // false.
            Assert.Equal(0, config.TranslationMode);
            Assert.Equal(1, config.ProgressMode);
            Assert.False(config.IsConfigured);
        }

        [Fact]
        public void SetModes_AreReadByTheNextAppConfig()
        {
            var config = new AppConfig(TestLogging.Provider);
            config.TranslationMode = 2;
            config.ProgressMode = 0;
            config.IsConfigured = true;

            // No save call is made, so each setter must persist the value by itself for a fresh
            // instance to read it back.
            var reloaded = new AppConfig(TestLogging.Provider);

            Assert.Equal(2, reloaded.TranslationMode);
            Assert.Equal(0, reloaded.ProgressMode);
            Assert.True(reloaded.IsConfigured);
        }

        [Fact]
        public void AFileThatLacksALaterKey_KeepsTheEarlierOnes()
        {
            // The file leaves out the key behind IsConfigured, so that value falls back to false
            // while the two keys that are present are still read.
            File.WriteAllText(TestLogging.ConfigFile, "{\"translation\":1,\"progress\":0}");

            var config = new AppConfig(TestLogging.Provider);

            Assert.Equal(1, config.TranslationMode);
            Assert.Equal(0, config.ProgressMode);
            Assert.False(config.IsConfigured);
        }
    }

    /// <summary>
    /// BgmShowService against a text-source service listening on 127.0.0.1:12080.
    /// </summary>
    public class BgmShowServiceTests : IDisposable
    {
        /// <summary>
        /// This is an IMusicCore whose Raise method lets the test fire MusicInfoChanged directly,
        /// with no player running.
        /// </summary>
        class PlayerStandIn : IMusicCore
        {
            public event EventHandler<MusicInfoChagedArgs> MusicInfoChanged;

            public void Start()
            {
            }

            public void CheckCurrentMusic()
            {
            }

            public void Raise(MusicInfoChagedArgs args) => MusicInfoChanged?.Invoke(this, args);
        }

        private readonly WebApplication server;
        /// <summary>
        /// The server's request threads add to this collection, and Post waits on it with a
        /// timeout.
        /// </summary>
        private readonly BlockingCollection<KeyValuePair<string, string>> posts = new BlockingCollection<KeyValuePair<string, string>>();
        private readonly PlayerStandIn player = new PlayerStandIn();
        private readonly AppConfig config;

        public BgmShowServiceTests()
        {
            File.Delete(TestLogging.ConfigFile);
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:12080");
            server = builder.Build();
            server.MapPost("/text", async (HttpContext context) =>
            {
                var body = JObject.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
                posts.Add(new KeyValuePair<string, string>(body["source_type"].Value<string>(), body["text"].Value<string>()));
            });
            // The server is started and awaited before the service is built, so the first post
            // already has a listener.
            server.StartAsync().Wait();

            config = new AppConfig(TestLogging.Provider);
            // No reference to the service is kept, so the player's event is the only way a test
            // reaches it.
            new BgmShowService(TestLogging.Provider, config, player);
        }

        public void Dispose()
        {
            // Stopping the server frees port 12080 for the server that the next test builds.
            server.StopAsync().Wait();
            File.Delete(TestLogging.ConfigFile);
        }

        /// <summary>
        /// Raises one update and returns the texts posted for it, by source.
        /// </summary>
        private Dictionary<string, string> Post(string title, string lyric, string trans, string progress, int expected)
        {
            player.Raise(new MusicInfoChagedArgs(title, lyric, trans, progress));
            var texts = new Dictionary<string, string>();
            for (int i = 0; i < expected; i++)
            {
                Assert.True(posts.TryTake(out var post, 10000), "a post did not arrive");
                texts[post.Key] = post.Value;
            }
            // After the expected posts arrive, the test waits a further 500 ms to make sure no
            // extra post follows. If a source posts twice, the later text overwrites the earlier
            // one.
            Assert.False(posts.TryTake(out _, 500), "more posts than expected");
            return texts;
        }

        [Fact]
        public void Title_HasTheProgressUnlessProgressModeIs0()
        {
            config.ProgressMode = 0;
            // With ProgressMode 0, the title is posted alone. With mode 1, the progress is
            // appended with no separator, giving "Song(00:05/03:00)".
            Assert.Equal("Song", Post("Song", "la", "", "(00:05/03:00)", 2)["obs-bgm-show-title"]);

            config.ProgressMode = 1;
            Assert.Equal("Song(00:05/03:00)", Post("Song", "la", "", "(00:05/03:00)", 2)["obs-bgm-show-title"]);
        }

        [Theory]
        [InlineData(0, "lyric")]
        [InlineData(1, "lyric trans")]
        [InlineData(2, "lyric\ntrans")]
        public void Words_FollowTheTranslationMode(int mode, string words)
        {
            config.TranslationMode = mode;

            var texts = Post("Song", "lyric", "trans", "", 2);

            // Mode 0 posts only the lyric, mode 1 joins the lyric and translation with a space,
            // and mode 2 joins them with Environment.NewLine.
            Assert.Equal(words.Replace("\n", Environment.NewLine), texts["obs-bgm-show-words"]);
        }

        [Fact]
        public void NullTitle_PostsThePlaceholders_AndAnEmptyLyricNoWords()
        {
            // The title "NULL" posts a placeholder text to both the title source and the words
            // source.
            var texts = Post("NULL", "", "", "", 2);
            Assert.Equal("请打开支持的播放器, 这里将显示歌名", texts["obs-bgm-show-title"]);
            Assert.Equal("请打开支持的播放器, 这里将显示歌词", texts["obs-bgm-show-words"]);

            // A real title with an empty lyric leads to a single post, for the title only.
            texts = Post("Song", "", "", "", 1);
            Assert.Equal(new[] { "obs-bgm-show-title" }, texts.Keys);
        }
    }

    public class MusicCoreTests
    {
        [Fact]
        public void CheckCurrentMusic_WithoutAPlayer_PublishesAnEmptyPlayerType()
        {
            IMessageBus bus = new MessageBus();
            var published = new TaskCompletionSource<CurrentMusicInfo>();
            // TrySetResult keeps only the first info received, so any later publish is ignored.
            bus.Subscre<CurrentMusicInfo>(info => published.TrySetResult(info), 0);

            new MusicCore(TestLogging.Provider, bus).CheckCurrentMusic();

            Assert.True(published.Task.Wait(10000));
            // With no supported player found, PlayerType is published as an empty string rather
            // than null.
            Assert.Equal("", published.Task.Result.PlayerType);
        }
    }
}
