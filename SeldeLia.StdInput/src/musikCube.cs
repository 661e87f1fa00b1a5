using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SeldeLia.Plugins;

namespace SeldeLia.StdInput
{
    /// <summary>
    /// Polls musikCube once per second and reports its state and current song to the host, based
    /// only on the main window title.
    /// </summary>
    public class musikCube : ISeldeLiaPlugin
    {
        #region Members

        private DispatcherTimer timer = new DispatcherTimer();
        private string oldWindowTitle = null;
        private IPluginHost host;
        private readonly BitmapImage playerGlyph;

        #endregion

        #region Constructor

        public musikCube()
        {
            // The tick handler is hooked before the interval is set. The timer does not run until
            // Enabled is set to true.
            timer.Tick += Timer_Tick;
            timer.Interval = new TimeSpan(0, 0, 1);
            playerGlyph = new BitmapImage(new Uri("pack://application:,,,/SeldeLia.StdInput;component/Resources/musikcube.png"));
        }

        #endregion

        #region Events

        public event EventHandler<SongEventArgs> SongChanged;

        public event EventHandler<StatusEventArgs> StatusChanged;

        #endregion

        #region Timer_Tick

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The process count chooses the outcome: none means PlayerNotFound, one is inspected, and
            // more than one means TooMuchInstance.
            var mcube = Process.GetProcessesByName("musikCube");
            var splitter = new Regex(@" - ", RegexOptions.Compiled);
            switch (mcube.Length)
            {
                case 0: // musikCube not running
                    if (StatusChanged != null)
                    {
                        StatusChanged(this, new StatusEventArgs(StatusPlayer.PlayerNotFound));
                    }
                    break;
                case 1: // musikCube found
                    var windowTitle = mcube[0].MainWindowTitle;
                    // If the title has not changed since the last tick, nothing is raised. Each
                    // status or song is therefore reported once per title change, not every
                    // second.
                    if (oldWindowTitle == windowTitle)
                        return; // same song playing as earlier
                    // The title is stored before it is parsed. A title that gives InvalidFormat or NoPlayingSong
                    // is also not reported again until it changes.
                    oldWindowTitle = windowTitle;

                    // musikCube is actually "stopped" when it is actually "unknown"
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
                        // Takes the text between the first character and the first "]". For
                        // example, "[Artist - Song] musikCube" gives "Artist - Song". A title
                        // without a "]" after its first character gives "".
                        var spltTitle = windowTitle.Substring(1, Math.Max(windowTitle.IndexOf(@"]") - 1, 0));
                        // Splitting "Artist - Song" gives pair[0] = "Artist" and pair[1] = "Song".
                        var pair = splitter.Split(spltTitle);
                        var songDetails = pair.Length < 2 ? string.Empty : pair[1].Trim();
                        // A blank or missing part after the separator means there are no usable
                        // song details, so InvalidFormat is reported instead of Ready.
                        if (songDetails.Length == 0)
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
                                StatusChanged(this, new StatusEventArgs(StatusPlayer.Ready));
                            }

                            if (SongChanged != null)
                            {
                                // The trimmed pair[0] is passed as the artist and the trimmed
                                // pair[1] as the title.
                                SongChanged(this, new SongEventArgs(pair[0].Trim(), songDetails));
                            }
                        }
                    }
                    break;
                default: // different versions of musikCube running???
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
            get { return "musikCube"; }
        }

        public string VariableName
        {
            get { return "musikCube"; }
        }

        public string PlayerHomepage
        {
            get { return @"http://www.musikcube.com/"; }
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
                host.Register(this);
            }
        }

        public bool Enabled
        {
            get { return timer.IsEnabled; }
            // Clearing the stored title makes the next tick report the current state even if the
            // title is the same as before the toggle.
            set
            {
                oldWindowTitle = null;
                // Runs one tick at once, so the host gets a status right away instead of after the
                // first one-second interval.
                if (value)
                    Timer_Tick(this, null);
                timer.IsEnabled = value;
            }
        }

        #endregion
    }
}
