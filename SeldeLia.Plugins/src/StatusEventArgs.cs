/*
 * Event payload pairing a StatusPlayer value with an optional text; both fields are set only by a
 * constructor and have no setters afterwards.
 */
using System;

namespace SeldeLia.Plugins
{
    public class StatusEventArgs : EventArgs
    {
        #region private var
        private string status;
        private StatusPlayer statusType;
        #endregion

        #region constructors
        /// <summary>
        /// Any StatusPlayer value is accepted with a text, not only Custom.
        /// </summary>
        public StatusEventArgs(StatusPlayer statusType, string status)
        {
            this.statusType = statusType;
            this.status = status;
        }

        /// <summary>
        /// Leaves status unassigned, so Status returns null for instances built this way.
        /// </summary>
        public StatusEventArgs(StatusPlayer statusType)
        {
            this.statusType = statusType;
        }
        #endregion

        #region public prop
        public string Status
        {
            get
            {
                return this.status;
            }
        }

        public StatusPlayer StatusPlayerType
        {
            get
            {
                return this.statusType;
            }
        }
        #endregion
    }
}
