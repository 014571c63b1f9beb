using System;

namespace Gallanix.ServerComms
{
    /// <summary>
    /// A session the server granted: who the user is and the save it last received.
    /// </summary>
    public class SessionArgs : EventArgs
    {
        public class SessionUserData
        {
            public int UserId;
            public string UserName;
        }

        public readonly SessionUserData UserData;
        public readonly long LastServerSaveTime;
        /// <summary>
        /// The saved state as JSON; empty when the server holds none.
        /// </summary>
        public readonly string ServerSave;

        public SessionArgs(int userId, string userName, long lastServerSaveTime, string serverSave)
        {
            UserData = new SessionUserData { UserId = userId, UserName = userName };
            LastServerSaveTime = lastServerSaveTime;
            ServerSave = serverSave;
        }
    }
}
