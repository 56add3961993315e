using System;

namespace bgm.Abstract
{
    public class MusicInfoChagedArgs : EventArgs
    {
        public MusicInfoChagedArgs(string title, string lyric, string trans, string progress)
        {
            Title = title;
            Lyric = lyric;
            Trans = trans;
            Progress = progress;
        }

        public string Title { get; }
        public string Lyric { get; }
        public string Trans { get; }
        public string Progress { get; }
    }

    public interface IMusicCore
    {
        /// <summary>
        /// Starts polling the player; each poll raises MusicInfoChanged.
        /// </summary>
        void Start();

        /// <summary>
        /// Publishes the current song once as a CurrentMusicInfo message.
        /// </summary>
        void CheckCurrentMusic();

        event EventHandler<MusicInfoChagedArgs> MusicInfoChanged;
    }

    /// <summary>
    /// Posts the song to the streaming software's text sources once it is created.
    /// </summary>
    public interface IBgmShowService
    {
    }
}
