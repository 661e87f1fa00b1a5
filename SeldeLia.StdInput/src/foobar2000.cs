/*
 * Polls once per second for a single running player process and reads the artist and song from the
 * part of its main window title before the first "[". Each tick raises at most one StatusChanged,
 * checking in turn for an empty title, a missing "[", a missing " - " and too few pieces. On
 * success it raises SongChanged right after Ready. Only the last window title is kept, so any
 * changed title that parses raises SongChanged again, even for the same song. Enabled clears that
 * title, runs one tick at once when turning on, and then starts or stops the timer.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SeldeLia.Plugins;

namespace SeldeLia.StdInput
{
    public class foobar2000 : ISeldeLiaPlugin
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

        public foobar2000()
        {
            timer.Tick += Timer_Tick;
            timer.Interval = new TimeSpan(0, 0, 1);
            // Loaded once here from a resource in this assembly and returned by PlayerGlyph.
            playerGlyph = new BitmapImage(new Uri("pack://application:,,,/SeldeLia.StdInput;component/Resources/foobar.png"));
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
            var foobar = Process.GetProcessesByName("foobar2000");
            var splitter = new Regex(@" - ", RegexOptions.Compiled);
            // The process count picks the branch: none gives PlayerNotFound, exactly one is
            // inspected, more than one gives TooMuchInstance.
            switch (foobar.Length)
            {
                case 0: // foobar2000 not running
                    if (StatusChanged != null)
                    {
                        StatusChanged(this, new StatusEventArgs(StatusPlayer.PlayerNotFound));
                    }
                    break;
                case 1: // foobar2000 found
                    var windowTitle = foobar[0].MainWindowTitle;
                    // If the title has not changed since the last tick, nothing is raised. This
                    // also covers titles that gave InvalidFormat or NoPlayingSong.
                    if (oldWindowTitle == windowTitle)
                        return; // same song playing as earlier
                    oldWindowTitle = windowTitle;
                    // An empty title is reported as MainTitleUndetectable, and the tick ends there.
                    if (windowTitle.Length == 0)
                    {
                        if (StatusChanged != null)
                        {
                            StatusChanged(this, new StatusEventArgs(StatusPlayer.MainTitleUndetectable));
                        }
                        return;
                    }
                    // Only the first "[" counts; it and everything after it are dropped before
                    // splitting.
                    var markerPos = windowTitle.IndexOf('[');
                    if (markerPos == -1)
                    {
                        if (StatusChanged != null)
                        {
                            StatusChanged(this, new StatusEventArgs(StatusPlayer.NoPlayingSong));
                        }
                        return;
                    }
                    // A title with "[" but no " - " anywhere is reported as InvalidFormat.
                    if (!splitter.IsMatch(windowTitle))
                    {
                        if (StatusChanged != null)
                        {
                            StatusChanged(this,
                                          new StatusEventArgs(StatusPlayer.InvalidFormat));
                        }
                        return;
                    }
                    // For "Artist - Song [x]" the "[" is at index 14, so "Artist - Song " is cut
                    // and trimmed to "Artist - Song". A "[" at index 0 gives "", which splits into
                    // one empty piece.
                    var spltTitle = windowTitle.Substring(0, markerPos).Trim();
                    // "Artist - Song" splits into "Artist" and "Song"; Split returns at least one
                    // piece, so pair[0] always exists.
                    var pair = splitter.Split(spltTitle);
                    // Fewer than two pieces means no artist and song can be told apart, so InvalidFormat
                    // is reported.
                    if (pair.Length < 2)
                    {
                        if (StatusChanged != null)
                        {
                            StatusChanged(this, new StatusEventArgs(StatusPlayer.InvalidFormat));
                        }
                    }
                    else
                    {
                        if (StatusChanged != null)
                        {
                            // Ready is raised before SongChanged, so subscribers see the status
                            // first.
                            StatusChanged(this, new StatusEventArgs(StatusPlayer.Ready));
                        }

                        if (SongChanged != null)
                        {
                            // The trimmed pair[0] is the artist and pair[1] the song; any further
                            // pieces are not used.
                            SongChanged(this, new SongEventArgs(pair[0].Trim(), pair[1].Trim()));
                        }
                    }
                    break;
                default: // different versions of foobar2000 running???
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
            get { return "foobar2000"; }
        }

        public string VariableName
        {
            get { return "foobar2000"; }
        }

        public string PlayerHomepage
        {
            get { return @"http://www.foobar2000.org/"; }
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
