/*
 * Polls once per second for a single running player process, reads its main window title and asks
 * that window for its play state through a Win32 message before parsing the title into artist and
 * song. Each tick raises StatusChanged with at most one outcome, and raises SongChanged only when
 * the parsed artist or song differs from the last one reported. The last window title and the last
 * artist and song are kept between ticks, so input that has not changed raises nothing. Setting
 * Enabled clears the stored title, runs one tick at once when turning on, and then starts or stops
 * the timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SeldeLia.Plugins;

namespace SeldeLia.StdInput
{
    public class Winamp : ISeldeLiaPlugin
    {
        #region Members

        /// <summary>
        /// Raises Timer_Tick on the dispatcher thread it was created on, and stays off until
        /// Enabled is set to true.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Title seen on the previous tick; null makes the next tick handle whatever title is
        /// shown, including an empty one.
        /// </summary>
        private string oldWindowTitle = null;
        /// <summary>
        /// Artist and song of the last SongChanged; Enabled does not clear them, so turning polling
        /// off and on with the same song gives Ready but no new SongChanged.
        /// </summary>
        private string artist;
        private string title;
        private IPluginHost host;
        /// <summary>
        /// Loaded once in the constructor from a resource in this assembly and returned by
        /// PlayerGlyph.
        /// </summary>
        private readonly BitmapImage playerGlyph;

        #endregion

        #region Constructor

        public Winamp()
        {
            timer.Tick += Timer_Tick;
            // One second between polls; the first poll after enabling runs at once from the
            // Enabled setter.
            timer.Interval = new TimeSpan(0, 0, 1);
            playerGlyph = new BitmapImage(new Uri("pack://application:,,,/SeldeLia.StdInput;component/Resources/winamp.png"));
        }

        #endregion

        #region Messaging

        /// <summary>
        /// SendMessage waits until the target window has handled the message and returns its reply
        /// as an int.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        #endregion

        #region Events

        /// <summary>
        /// Raised only when the parsed artist or song differs from the last pair raised, and always
        /// after Ready on the same tick.
        /// </summary>
        public event EventHandler<SongEventArgs> SongChanged;

        /// <summary>
        /// Raised at most once per tick, and not at all when the title has not changed.
        /// </summary>
        public event EventHandler<StatusEventArgs> StatusChanged;

        #endregion

        #region Timer_Tick

        /// <summary>
        /// Called by the timer and once directly by Enabled; the sender and event arguments are not
        /// read.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            var winamp = Process.GetProcessesByName("winamp");
            var splitter = new Regex(@" - ", RegexOptions.Compiled);
            // The process count picks the branch: none gives PlayerNotFound, exactly one is
            // inspected, more than one gives TooMuchInstance.
            switch (winamp.Length)
            {
                case 0: // Winamp not running
                    if (StatusChanged != null)
                    {
                        StatusChanged(this, new StatusEventArgs(StatusPlayer.PlayerNotFound));
                    }
                    break;
                case 1: // Winamp found
                    var windowTitle = winamp[0].MainWindowTitle;
                    // Only the title is compared, before the play state is queried, so a change in
                    // play state with the same title raises nothing.
                    if (oldWindowTitle == windowTitle)
                        return; // same song playing as earlier
                    oldWindowTitle = windowTitle;
                    var playState = SendMessage(winamp[0].MainWindowHandle, 1024, 0, 104);
                    // Only return values 3 and 1 lead to title parsing. Any other value is
                    // reported as NoPlayingSong.
                    switch (playState)
                    {
                        case 3: // paused
                        case 1: // playing
                            // An empty title is reported as MainTitleUndetectable even when the play state is 1
                            // or 3.
                            if (windowTitle.Length == 0)
                            {
                                if (StatusChanged != null)
                                {
                                    StatusChanged(this, new StatusEventArgs(StatusPlayer.MainTitleUndetectable));
                                }
                                // The empty title is already stored, so it is not reported again
                                // until the title changes.
                                return;
                            }
                            // Removes everything up to and including the "." of the first ". ";
                            // for "12. A - B - Tail" IndexOf gives 2, so 3 characters go and " A -
                            // B - Tail" remains. Without ". " IndexOf is -1, so nothing is
                            // removed.
                            var spltTitle = windowTitle.Remove(0,windowTitle.IndexOf(@". ")+1);
                            // " A - B - Tail" splits into " A", "B" and "Tail"; pieces after the
                            // second are not used.
                            var pair = splitter.Split(spltTitle);
                            // At least two " - " separators are needed, as in artist, song and a
                            // trailing part. With fewer than three pieces, InvalidFormat is reported.
                            if (pair.Length < 3)
                            {
                                if (StatusChanged != null)
                                {
                                    StatusChanged(this, new StatusEventArgs(StatusPlayer.InvalidFormat));
                                }
                            }
                            else
                            {
                                // Ready is raised on every changed title, even when the song
                                // turns out to be the same one.
                                if (StatusChanged != null)
                                {
                                    StatusChanged(this, new StatusEventArgs(StatusPlayer.Ready));
                                }
                                // The leading space left by the cut is removed here, so " A"
                                // becomes "A".
                                var newArtist = pair[0].Trim();
                                var newTitle = pair[1].Trim();
                                // Returning here leaves the stored artist and song as they were.
                                if (newArtist == artist && newTitle == title)
                                    // same song playing as earlier
                                    return;
                                // Stored so that a later title with the same artist and song
                                // raises no SongChanged.
                                artist = newArtist;
                                title = newTitle;

                                if (SongChanged != null)
                                {
                                    SongChanged(this, new SongEventArgs(newArtist, newTitle));
                                }
                            }
                            break;
                        default:
                            if (StatusChanged != null)
                            {
                                StatusChanged(this, new StatusEventArgs(StatusPlayer.NoPlayingSong));
                            }
                            break;
                    }
                    break;
                default:// Different versions of Winamp running???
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
            get {return "Winamp"; }
        }

        public string VariableName
        {
            get { return "Winamp"; }
        }

        public string PlayerHomepage
        {
            get { return @"http://www.winamp.com/"; }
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
