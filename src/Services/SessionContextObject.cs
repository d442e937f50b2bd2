namespace QuaneRen.MP2003.Documents.Services
{
    /// <summary>
    /// Base of every object that works inside a session: it keeps the session it was built with,
    /// so its loads and checks use that session's connection and user.
    /// </summary>
    public abstract class SessionContextObject
    {
        private readonly Session session;

        protected SessionContextObject(Session session)
        {
            this.session = session;
        }

        public Session Session
        {
            get { return session; }
        }
    }
}
