using System;
using System.Windows;
using SeldeLia.Plugins;
using SeldeLia.StdInput;

namespace SeldeLia.Example
{
    /// <summary>
    /// Example of the loading program's part: the host that plug-ins register with, which prints
    /// what each plug-in reports.
    /// </summary>
    public class ConsoleHost : IPluginHost
    {
        public void Register(ISeldeLiaPlugin plugin)
        {
            Console.WriteLine("{0} ({1}) {2}", plugin.PlayerName, plugin.VariableName, plugin.PlayerHomepage);
            plugin.StatusChanged += Plugin_StatusChanged;
            plugin.SongChanged += Plugin_SongChanged;
        }

        private void Plugin_StatusChanged(object sender, StatusEventArgs e)
        {
            Console.WriteLine("{0}: {1} {2}", ((ISeldeLiaPlugin)sender).PlayerName, e.StatusPlayerType, e.Status);
        }

        private void Plugin_SongChanged(object sender, SongEventArgs e)
        {
            Console.WriteLine("{0}: {1} - {2}", ((ISeldeLiaPlugin)sender).PlayerName, e.Artist, e.Title);
        }
    }

    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // The application registers the pack:// scheme of the glyphs and gives the plug-ins'
            // timers their dispatcher.
            var app = new Application();
            var host = new ConsoleHost();
            ISeldeLiaPlugin[] plugins = { new Winamp(), new WindowsMediaPlayer(), new foobar2000(), new musikCube() };
            foreach (var plugin in plugins)
            {
                plugin.Host = host;
                plugin.Enabled = true;
            }
            app.Run();
        }
    }
}
