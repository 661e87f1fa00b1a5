/*
 * Lists the status kinds that StatusEventArgs carries.
 */
namespace SeldeLia.Plugins
{
    public enum StatusPlayer
    {
        /// <summary>
        /// Being zero, Custom is also the enum's default value; the other members follow as 1
        /// through 6.
        /// </summary>
        Custom = 0,
        Ready,
        PlayerNotFound,
        NoPlayingSong,
        InvalidFormat,
        TooMuchInstance,
        MainTitleUndetectable
    }
}
