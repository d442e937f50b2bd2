namespace QuaneRen.MP2003.Globals
{
    /// <summary>
    /// Keys of document header fields (stored as int in LOCALDOCHEADER.FIELDKEY).
    /// Aliases share the value of the member they stand for.
    /// </summary>
    public enum DocumentHeaderKey
    {
        ADDRESS = 1,
        Attachment = 2,
        ByDocument = 3,
        CashOrderNum = 4,
        CERO = 5,
        CITY = 6,
        Comment = 7,
        COMPANY = CompanyID,
        COMPANY_NAME = 8,
        CompanyID = 9,
        CreateUserId = 10,
        Creator = 11,
        CreatorName = 12,
        DepartmentKey = 13,
        Discount = 14,
        DiscountValueInCurrency = 15,
        DiscountValueInPercent = 16,
        DocCurrencyName = 17,
        DocMergeInField = 18,
        EDRPOU = 19,
        FIRM = FirmID,
        FIRM_NAME = 20,
        FIRM_TO_ID = 21,
        FirmID = 22,
        FirmIDCreatorKey = FirmID,
        IPN = 23,
        IsConsignment = 24,
        IsDocGoodsListReadOnly = 25,
        IsUseVAT = 26,
        LoroAccount = 27,
        OperationTypeKey = 28,
        ParentDocID = 29,
        ParentDocNumber = 30,
        ParentDocType = 31,
        PaymentModeType = 32,
        PRCLEVEL = 33,
        REGION = 34,
        REGNUM = 35,
        SECWAREHOUSE = 36,
        Sum = 37,
        SumTotal = 38,
        SumTotalVAT = 39,
        SumVAT = 40,
        TAX = 41,
        TAXCERO = 42,
        TAXIDENTNUM = 43,
        TaxGrpID = 44,
        TransactionPerson = 45,
        USER = UserId,
        USER_NAME = UserFullName,
        UserFullName = 46,
        UserId = 47,
        VisitID = 48,
        WAREHOUSE = 49
    }

    /// <summary>Document types (stored as int in LOCALDOC.DOCTYPE).</summary>
    public enum DocumentType
    {
        Invoice = 1,
        ReceiptInventory = 2,
        LossInventory = 3,
        DiscardingCertificate = 4,
        DelReq = 5,
        DelReqResp = 6,
        PaymentOrder = 7,
        BillToPay = 8,
        RequestPaymentOrder = 9,
        TaxBill = 10,
        RelocationFrom = 11,
        RelocationTo = 12,
        ExpenditureRefund = 13,
        ExpenditureReturn = 14,
        CashInOrder = 15,
        CashOutOrder = 16,
        /// <summary>Task document of an expenditure (RequestPaymentOrder).</summary>
        ExpenditureTask = 17
    }

    /// <summary>Document statuses (stored as int in LOCALDOC.DOCSTATUS).</summary>
    public enum DocumentStatus
    {
        Undefined = 0,
        New = 1,
        Edit = 2,
        Consistent = 3,
        Closed = 4,
        Completed = Closed,
        Confirmed = 5,
        Raw = 6,
        Removed = 7
    }

    /// <summary>Task statuses (stored as int in TASK.TASKSTATUS).</summary>
    public enum TaskStatus
    {
        Initial = 0,
        Executing = 1,
        Finished = 2,
        Imported = 3,
        Closed = 4
    }

    /// <summary>Kind of installation the library runs in.</summary>
    public enum SystemType
    {
        Shop = 1,
        Office = 2
    }

    /// <summary>Payment mode of a cash order.</summary>
    public enum PaymentModeType
    {
        Cash = 0,
        NonCash = 1
    }
}
