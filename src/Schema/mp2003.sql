-- MP2003 document manager schema (PostgreSQL 15). Run on an empty database.
-- Names are unquoted, so PostgreSQL folds them to lower case; the library reads columns
-- case-insensitively. Dates are 'yyyyMMdd' text; enums and flags are int.

-- Settings and ID counters ----------------------------------------------------------------

-- Last ID handed out per table and field (DataProvider.GetNextID).
CREATE TABLE IDCOUNTER (
    TABLENAME   varchar(64) NOT NULL,
    FIELDNAME   varchar(64) NOT NULL,
    LASTID      int         NOT NULL,
    PRIMARY KEY (TABLENAME, FIELDNAME)
);

-- Synchronisation settings (SAREALIST, SYSTEMID).
CREATE TABLE MDSCFG (
    PARAMNAME   varchar(64) PRIMARY KEY,
    PARAMVALUE  text
);

-- Document manager settings (USEMDSDOCPREFIX, MDSDOCPREFIX, CURRENCYNAME).
CREATE TABLE MDSDOCMANAGERCFG (
    PARAMNAME   varchar(64) PRIMARY KEY,
    PARAMVALUE  text
);

-- Firms, sales areas, users ---------------------------------------------------------------

CREATE TABLE FIRM (
    FIRMID      int  PRIMARY KEY,
    FIRMNAME    text,
    DOCPREFIX   text NOT NULL DEFAULT '',
    DELFLAG     int  NOT NULL DEFAULT 0
);

CREATE TABLE SAREA (
    SAREAID     int  PRIMARY KEY,
    FIRMID      int  NOT NULL REFERENCES FIRM (FIRMID),
    SAREANAME   text,
    DELFLAG     int  NOT NULL DEFAULT 0
);

CREATE TABLE SAUSER (
    SAUSERID        int  PRIMARY KEY,
    SAUSERPROFILEID int  NOT NULL,
    SAUSERFULLNAME  text,
    ISACTIVE        int  NOT NULL DEFAULT 1,
    ISGUEST         int  NOT NULL DEFAULT 0,
    SAREACONTROL    int  NOT NULL DEFAULT 0
);

-- Sales areas a user works in.
CREATE TABLE SAUSERSAREA (
    SAUSERID    int NOT NULL,
    SAREAID     int NOT NULL,
    PRIMARY KEY (SAUSERID, SAREAID)
);

-- Rights of a profile: SAUSERPVGKEY = permission object, SAUSERPVGVALUE = permission bit mask.
CREATE TABLE SAUSERPVG (
    SAUSERPVGKEY    int NOT NULL,
    SAUSERPROFILEID int NOT NULL,
    SAUSERPVGVALUE  int NOT NULL,
    PRIMARY KEY (SAUSERPVGKEY, SAUSERPROFILEID)
);

-- Reference data --------------------------------------------------------------------------

CREATE TABLE COMPANY (
    COMPANYID   int  PRIMARY KEY,
    COMPANYNAME text,
    TAXIDENTNUM text NOT NULL DEFAULT '',
    REGISTRYNUM text NOT NULL DEFAULT '',
    DELFLAG     int  NOT NULL DEFAULT 0
);

CREATE TABLE TAXGRP (
    TAXGRPID    int  PRIMARY KEY,
    TAXGRPNAME  text,
    TAXGRPRATE  int  NOT NULL
);

CREATE TABLE GRP (
    GRPID       int  PRIMARY KEY,
    PARENTGRPID int,
    OFFERID     int,
    GRPNAME     text,
    DELFLAG     int  NOT NULL DEFAULT 0,
    UPDATENUM   int  NOT NULL DEFAULT 0
);

CREATE TABLE UNIT (
    UNITID      int  PRIMARY KEY,
    UNITNAME    text
);

CREATE TABLE ART (
    ARTID       int  PRIMARY KEY,
    GRPID       int  NOT NULL,
    ARTCODE     int  NOT NULL,
    ARTNAME     text,
    TAXGRPID    int  NOT NULL,
    DELFLAG     int  NOT NULL DEFAULT 0,
    UPDATENUM   int  NOT NULL DEFAULT 0
);

-- Barcode templates: BARCMASK has one char per barcode digit ('0'-'9', 'C', 'Q', 'X').
CREATE TABLE BARC (
    BARCID      int  PRIMARY KEY,
    BARCTYPE    int  NOT NULL,
    BARCMASK    text NOT NULL
);

CREATE TABLE PACK (
    PACKID          int  PRIMARY KEY,
    ARTID           int  NOT NULL,
    BARCID          int,
    TAREID          int,
    OFFERID         int,
    UNITID          int  NOT NULL,
    PROPERTYGRPID   int,
    PACKNAME        text,
    PACKQUANT       int  NOT NULL,
    QUANTMASK       int  NOT NULL,
    PACKDTYPE       int  NOT NULL,
    PACKSHELFLIFE   int  NOT NULL,
    ISDEFAULT       int  NOT NULL,
    DELFLAG         int  NOT NULL DEFAULT 0,
    UPDATENUM       int  NOT NULL DEFAULT 0
);

CREATE TABLE PACKPRC (
    PACKID          int     NOT NULL,
    PRCLEVELID      int     NOT NULL,
    PACKPRICE       numeric NOT NULL,
    PACKMINPRICE    numeric NOT NULL DEFAULT 0,
    PRIMARY KEY (PACKID, PRCLEVELID)
);

CREATE TABLE PRCLEVEL (
    PRCLEVELID      int  PRIMARY KEY,
    PRCLEVELNAME    text,
    DELFLAG         int  NOT NULL DEFAULT 0
);

-- Extra barcodes of a pack.
CREATE TABLE EXBARC (
    PACKID      int  NOT NULL,
    BARCODE     text NOT NULL,
    DELFLAG     int  NOT NULL DEFAULT 0,
    UPDATENUM   int  NOT NULL DEFAULT 0,
    PRIMARY KEY (PACKID, BARCODE)
);

CREATE TABLE WAREHOUSE (
    WAREHOUSEID     int  PRIMARY KEY,
    WAREHOUSENAME   text,
    DELFLAG         int  NOT NULL DEFAULT 0
);

-- Stock of a pack in a warehouse of a sales area (stored amount, see Quantity).
CREATE TABLE REST (
    SAREAID     int NOT NULL,
    WAREHOUSEID int NOT NULL,
    PACKID      int NOT NULL,
    QUANTITY    int NOT NULL,
    PRIMARY KEY (SAREAID, WAREHOUSEID, PACKID)
);

-- Local documents ---------------------------------------------------------------------------

-- A new document row is stored locked by its creator (BLOCKSAUSERID); BLOCKSAUSERID may be
-- the built-in system user, which has no SAUSER row, so it has no foreign key.
CREATE TABLE LOCALDOC (
    DOCID               int         PRIMARY KEY,
    PARENTDOCID         int,
    SAREAID             int,
    BLOCKSAUSERID       int,
    DOCDATE             varchar(8)  NOT NULL,
    DOCTYPE             int         NOT NULL,
    DOCSTATUS           int         NOT NULL,
    DOCNUM              text        NOT NULL,
    DELFLAG             int         NOT NULL DEFAULT 0,
    BLOCKMACHINENAME    text
);

-- Header fields: FIELDKEY = DocumentHeaderKey.
CREATE TABLE LOCALDOCHEADER (
    DOCID       int  NOT NULL REFERENCES LOCALDOC (DOCID) ON DELETE CASCADE,
    FIELDKEY    int  NOT NULL,
    FIELDVALUE  text,
    PRIMARY KEY (DOCID, FIELDKEY)
);

CREATE TABLE LOCALDOCITEMS (
    DOCID               int NOT NULL REFERENCES LOCALDOC (DOCID) ON DELETE CASCADE,
    DOCITEMNUM          int NOT NULL,
    ARTID               int,
    ARTCODE             int,
    PACKID              int,
    ARTNAME             text,
    PACKNAME            text,
    QUANTMASK           int,
    PACKDTYPE           int,
    UNITID              int,
    UNITNAME            text,
    TAXGRPRATE          int,
    QUANTITY            int,
    EXPECTEDQUANTITY    int,
    PRICE               numeric,
    PRICEVAT            numeric,
    ITEMSUM             numeric,
    ITEMSUMVAT          numeric,
    DISCSUM             numeric,
    BARCODE             text,
    PRIMARY KEY (DOCID, DOCITEMNUM)
);

-- Task of a task document (DOCID); its parent is LOCALDOC.PARENTDOCID of that document.
CREATE TABLE TASK (
    DOCID               int         PRIMARY KEY REFERENCES LOCALDOC (DOCID) ON DELETE CASCADE,
    TASKUSERID          int         NOT NULL,
    TASKUSERFULLNAME    text,
    TASKDATE            varchar(8)  NOT NULL,
    TASKSTATUS          int         NOT NULL
);

-- Export of closed documents ----------------------------------------------------------------

CREATE TABLE DOC (
    SAREAID     int         NOT NULL,
    SYSTEMID    int         NOT NULL,
    DOCID       int         PRIMARY KEY,
    DOCDATE     varchar(8)  NOT NULL,
    DOCTYPE     int         NOT NULL,
    DOCNUM      text        NOT NULL,
    HEADERQTY   int         NOT NULL,
    ITEMSQTY    int         NOT NULL,
    DELFLAG     int         NOT NULL DEFAULT 0,
    UPDATENUM   int         NOT NULL DEFAULT 0
);

CREATE TABLE DOCHEADER (
    SAREAID     int  NOT NULL,
    SYSTEMID    int  NOT NULL,
    DOCID       int  NOT NULL,
    FIELDKEY    int  NOT NULL,
    FIELDVALUE  text,
    DELFLAG     int  NOT NULL DEFAULT 0,
    UPDATENUM   int  NOT NULL DEFAULT 0,
    PRIMARY KEY (DOCID, FIELDKEY)
);

CREATE TABLE DOCITEMS (
    SAREAID     int     NOT NULL,
    SYSTEMID    int     NOT NULL,
    DOCID       int     NOT NULL,
    DOCITEMNUM  int     NOT NULL,
    ARTID       int,
    ARTCODE     int,
    PACKID      int,
    ARTNAME     text,
    PACKNAME    text,
    PACKDTYPE   int,
    QUANTMASK   int,
    UNITID      int,
    UNITNAME    text,
    TAXGRPRATE  int,
    QUANTITY    int,
    PRICE       numeric,
    PRICEVAT    numeric,
    ITEMSUM     numeric,
    ITEMSUMVAT  numeric,
    DISCSUM     numeric,
    DELFLAG     int     NOT NULL DEFAULT 0,
    UPDATENUM   int     NOT NULL DEFAULT 0,
    PRIMARY KEY (DOCID, DOCITEMNUM)
);
