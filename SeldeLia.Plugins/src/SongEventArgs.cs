using System;

namespace SeldeLia.Plugins
{
    /// <summary>
    /// Carries the artist and title of the detected song; both are fixed at construction and
    /// exposed read-only.
    /// </summary>
    public class SongEventArgs : EventArgs
    {
        #region private var
        private string artist;
        private string title;
        #endregion

        #region constructors
        public SongEventArgs(string artist, string title)
        {
            this.artist = artist;
            this.title = title;
        }
        #endregion

        #region public prop
        public string Artist
        {
            get
            {
                return this.artist;
            }
        }

        public string Title
        {
            get
            {
                return this.title;
            }
        }
        #endregion
    }
}
