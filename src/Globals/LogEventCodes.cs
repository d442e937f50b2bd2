namespace QuaneRen.Globals
{
    /// <summary>
    /// Event codes passed to <see cref="MPLogInfoHolder.GetLogInfo"/>.
    /// </summary>
    public static class LogEventCodes
    {
        /// <summary>Writing the document model failed.</summary>
        public const int DocManager_DocumentModelWriteError = 1001;
        /// <summary>The document model refused an action for lack of rights.</summary>
        public const int DocManager_DocumentModelPermissionDenied = 1002;

        /// <summary>Event codes of the document manager.</summary>
        public static class DocManager
        {
            public const int General = 2000;
            public const int Error = 2001;
            public const int Warning = 2002;
            public const int Permission = 2003;
            public const int AccessDenied = 2004;
            public const int DOC = 2005;
            public const int Documents = 2006;
            public const int DocumentsAccessDenied = 2007;
            public const int CANNOT_CREATE_NEW_DOC = 2008;
            public const int CANNOT_LOAD_DOCUMENT = 2009;
            public const int UnableToLoadDocument = 2010;
            public const int NoPermissionToLoadDocument = 2011;
            public const int LoadSaveError = 2012;
            public const int GoodItem = 2013;
            public const int GoodItemError = 2014;
            public const int ItemStorageLoadError = 2015;
            public const int ObjectActionFailed = 2016;
            public const int ObjectGetError = 2017;
        }
    }
}
