using bgm.Abstract;

namespace bgm.Common
{
    /// <summary>
    /// A player's version is not supported; the link downloads one that is.
    /// </summary>
    public class DefaultVersionInfo : DefaultVersionArgs
    {
        public DefaultVersionInfo(string musicType, string downloadLink) : base(musicType, downloadLink)
        {
        }
    }

    /// <summary>
    /// The song found by a check; PlayerType is empty when no player runs.
    /// </summary>
    public class CurrentMusicInfo : MusicInfoChagedArgs
    {
        public CurrentMusicInfo(string playerType, string title, string lyric, string trans, string progress) : base(title, lyric, trans, progress)
        {
            PlayerType = playerType;
        }

        public string PlayerType { get; }
    }

    public class ShowMainWindow
    {
    }

    public class MainWindowClose
    {
    }
}
