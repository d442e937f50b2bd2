using System;

namespace QuaneRen.Globals
{
    /// <summary>
    /// Context of a log line: the event code and the user the event happened to.
    /// </summary>
    public class MPLogInfoHolder
    {
        private readonly int eventCode;
        private readonly int userID;

        private MPLogInfoHolder(int eventCode, int userID)
        {
            this.eventCode = eventCode;
            this.userID = userID;
        }

        /// <summary>Builds the log info for an event code (see <see cref="LogEventCodes"/>) and a user.</summary>
        public static MPLogInfoHolder GetLogInfo(int eventCode, int userID)
        {
            return new MPLogInfoHolder(eventCode, userID);
        }

        /// <summary>User ID.</summary>
        public int UserID { get { return userID; } }

        /// <summary>Text printed by <see cref="Log"/>.</summary>
        public override string ToString()
        {
            return String.Format("event={0} user={1}", eventCode, userID);
        }
    }
}
