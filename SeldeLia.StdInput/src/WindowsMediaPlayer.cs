/*
 * Polls once per second for a single running player process and turns its main window title into a
 * status and, when the title parses, an artist and a song. Each tick raises StatusChanged with at
 * most one outcome and, on success, raises SongChanged right after Ready. Only the last window
 * title is kept, so every changed title that parses raises SongChanged, even when the artist and
 * song are the same as before. Setting Enabled clears that title, runs one tick at once when
 * turning on, and then starts or stops the timer.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SeldeLia.Plugins;

namespace SeldeLia.StdInput
{
    public class WindowsMediaPlayer : ISeldeLiaPlugin
    {
        #region Members

        /// <summary>
        /// Raises Timer_Tick on its dispatcher's thread every second once Enabled turns it on.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Title from the previous tick; null makes the next tick handle the current title even if
        /// it is unchanged.
        /// </summary>
        private string oldWindowTitle = null;
        private IPluginHost host;
        private readonly BitmapImage playerGlyph;

        #endregion

        #region Constructor

        public WindowsMediaPlayer()
        {
            timer.Tick += Timer_Tick;
            timer.Interval = new TimeSpan(0, 0, 1);
            // Loaded once here from a resource in this assembly and returned by PlayerGlyph.
            playerGlyph = new BitmapImage(new Uri("pack://application:,,,/SeldeLia.StdInput;component/Resources/wmp.png"));
        }

        #endregion

        #region Events

        public event EventHandler<SongEventArgs> SongChanged;

        public event EventHandler<StatusEventArgs> StatusChanged;

        #endregion

        #region Timer_Tick

        /// <summary>
        /// Called by the timer and once directly by Enabled; the sender and event arguments are not
        /// read.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            var wmp = Process.GetProcessesByName("wmplayer");
            var splitter = new Regex(@" - ", RegexOptions.Compiled);
            // The process count picks the branch: none gives PlayerNotFound, exactly one is
            // inspected, more than one gives TooMuchInstance.
            switch (wmp.Length)
            {
                case 0: // WMP not running
                    if (StatusChanged != null)
                    {
                        StatusChanged(this, new StatusEventArgs(StatusPlayer.PlayerNotFound));
                    }
                    break;
                case 1: // WMP found
                    var windowTitle = wmp[0].MainWindowTitle;
                    // A title seen on the previous tick raises nothing, including one that gave
                    // InvalidFormat or NoPlayingSong, until it changes.
                    if (oldWindowTitle == windowTitle)
                        return; // same song playing as earlier
                    // Stored before parsing, so a title is handled once whatever its outcome.
                    oldWindowTitle = windowTitle;
                    // An empty title is reported as MainTitleUndetectable.
                    if (windowTitle.Length == 0)
                    {
                        if (StatusChanged != null)
                        {
                            StatusChanged(this, new StatusEventArgs(StatusPlayer.MainTitleUndetectable));
                        }
                    }
                    else if (!splitter.IsMatch(windowTitle))
                    {
                        if (StatusChanged != null)
                        {
                            StatusChanged(this, new StatusEventArgs(StatusPlayer.NoPlayingSong));
                        }
                    }
                    else
                    {
                        // Cuts the title just before the three characters that come before
                        // "Windows Media Player". For example, "Artist - Song - Windows Media
                        // Player" gives "Artist - Song". A title without it gives "".
                        var spltTitle = windowTitle.Substring(0, Math.Max(windowTitle.IndexOf("Windows Media Player") - 3, 0));
                        // "Artist - Song" splits into "Artist" and "Song". An empty cut splits
                        // into one empty piece, so pair always has at least one element and
                        // pair[0] can be read.
                        var pair = splitter.Split(spltTitle);
                        var newArtist = pair[0].Trim();
                        // A blank artist or a missing song is reported as InvalidFormat, and no
                        // SongChanged is raised.
                        if (pair.Length < 2 || newArtist.Length == 0)
                        {
                            // nothing much is known
                            if (StatusChanged != null)
                            {
                                StatusChanged(this, new StatusEventArgs(StatusPlayer.InvalidFormat));
                            }
                        }
                        else
                        {
                            if (StatusChanged != null)
                            {
                                // Ready is raised before SongChanged, so subscribers see the
                                // status first.
                                StatusChanged(this, new StatusEventArgs(StatusPlayer.Ready));
                            }

                            if (SongChanged != null)
                            {
                                // pair[1] becomes the song; further pieces are not used, so "A - B
                                // - C" before the suffix gives artist "A" and song "B".
                                SongChanged(this, new SongEventArgs(newArtist, pair[1].Trim()));
                            }
                        }
                    }
                    break;
                default: // different versions of WMP running???
                    if (StatusChanged != null)
                    {
                        StatusChanged(this, new StatusEventArgs(StatusPlayer.TooMuchInstance));
                    }
                    break;
            }
        }

        #endregion

        #region ISeldeLiaPlugin Members

        public string PlayerName
        {
            get { return "Windows Media Player"; }
        }

        public string VariableName
        {
            get { return "WindowsMediaPlayer"; }
        }

        public string PlayerHomepage
        {
            get { return @"http://www.microsoft.com/france/internet/produits/windowsmedia/default.mspx"; }
        }

        public BitmapImage PlayerGlyph
        {
            get { return playerGlyph; }
        }

        public IPluginHost Host
        {
            get { return host; }
            set
            {
                host = value;
                // Each assignment stores the host and then registers this plugin with it.
                host.Register(this);
            }
        }

        public bool Enabled
        {
            get { return timer.IsEnabled; }
            set
            {
                // Clearing the stored title makes the next tick report the current state even when
                // the title is unchanged.
                oldWindowTitle = null;
                // Runs one tick immediately, so subscribers get a status without waiting for the
                // first interval.
                if (value)
                    Timer_Tick(this, null);
                // Set after the manual tick, so the timer's first tick comes one interval later.
                timer.IsEnabled = value;
            }
        }

        #endregion
    }
}
