namespace QuaneRen.MP2003.Globals
{
    /// <summary>
    /// Table and column names of the database, and the keys of the settings tables.
    /// </summary>
    public static class SyncConst
    {
        /// <summary>Table LOCALDOC.</summary>
        public static class LocalDoc
        {
            public const string TableName = "LOCALDOC";
            public const string DocID = "DOCID";
            public const string DocStatus = "DOCSTATUS";
            public const string DocType = "DOCTYPE";
            public const string ParentDocID = "PARENTDOCID";
        }

        /// <summary>Table LOCALDOCHEADER.</summary>
        public static class LocalDocHeader
        {
            public const string DocID = "DOCID";
            public const string FieldKey = "FIELDKEY";
            public const string FieldValue = "FIELDVALUE";
        }

        /// <summary>Table LOCALDOCITEMS.</summary>
        public static class LocalDocItems
        {
            public const string TableName = "LOCALDOCITEMS";
            public const string DocItemNum = "DOCITEMNUM";
            public const string ItemSum = "ITEMSUM";
            public const string ItemSumVAT = "ITEMSUMVAT";
            public const string DiscountSum = "DISCSUM";
            public const string TaxGrpRate = "TAXGRPRATE";
        }

        /// <summary>Table SAREA.</summary>
        public static class SArea
        {
            public const string SAreaID = "SAREAID";
        }

        /// <summary>Setting keys of MDSCFG.</summary>
        public static class MDSCfg
        {
            public const string SAreaKey = "SAREALIST";
            public const string SystemIDKey = "SYSTEMID";
        }

        /// <summary>Setting keys of MDSDOCMANAGERCFG.</summary>
        public static class MDSDocManagerCfg
        {
            public const string UseMDSDocPrefix = "USEMDSDOCPREFIX";
            public const string MDSDocPrefix = "MDSDOCPREFIX";
            public const string CurrencyName = "CURRENCYNAME";
        }
    }

    /// <summary>Constants of stored values.</summary>
    public static class DBConst
    {
        /// <summary>Separator of the area IDs in the SAREALIST setting.</summary>
        public const char SAreaDelimiter = ';';
    }
}
