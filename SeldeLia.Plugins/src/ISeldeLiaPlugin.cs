/*
 * Defines what a plugin exposes: read-only descriptive properties, a settable Host and Enabled
 * flag, and two events that push song and status changes to subscribers.
 */
using System;
using System.Windows.Media.Imaging;

namespace SeldeLia.Plugins
{
    public interface ISeldeLiaPlugin
    {
        #region prop
        string PlayerName  { get; }
        string VariableName  { get; }
        BitmapImage PlayerGlyph { get; }
        string PlayerHomepage { get; }
        /// <summary>
        /// The setter lets the host reference be assigned after the plugin is constructed.
        /// </summary>
        IPluginHost Host { get; set; }
        bool Enabled { get; set; }
        #endregion
        #region event
        event EventHandler<SongEventArgs> SongChanged;
        event EventHandler<StatusEventArgs> StatusChanged;
        #endregion
    }
}
