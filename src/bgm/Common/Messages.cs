namespace bgm.Common
{
    /// <summary>
    /// A player's version is not supported; the link downloads one that is.
    /// </summary>
    public class DefaultVersionInfo
    {
        public DefaultVersionInfo(string musicType, string downloadLink)
        {
            MusicType = musicType;
            DownloadLink = downloadLink;
        }

        public string MusicType { get; }
        public string DownloadLink { get; }
    }

    /// <summary>
    /// The song found by a check; PlayerType is empty when no player runs.
    /// </summary>
    public class CurrentMusicInfo
    {
        public CurrentMusicInfo(string playerType, string title, string lyric, string trans, string progress)
        {
            PlayerType = playerType;
            Title = title;
            Lyric = lyric;
            Trans = trans;
            Progress = progress;
        }

        public string PlayerType { get; }
        public string Title { get; }
        public string Lyric { get; }
        public string Trans { get; }
        public string Progress { get; }
    }

    public class ShowMainWindow
    {
    }

    public class MainWindowClose
    {
    }
}
