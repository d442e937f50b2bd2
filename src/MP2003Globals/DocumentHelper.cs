/*
 * Gives each DocumentType its readable name, its short prefix, its task type and the permission
 * object its rights are granted on. Each answer comes from one switch or test on the type alone,
 * with no session or database access. Every switch lists all seventeen DocumentType members, and
 * any other value reaches the default branch and throws ArgumentException with
 * CultureStrings.UnknownDocType. A new DocumentType member therefore needs a case in GetDocName,
 * GetDocPrefix and ConvertToPermissionObject, or those calls throw for it.
 */
using System;
using QuaneRen.MP2003.Documents;
using QuaneRen.MP2003.Globals.UserPermission;

namespace QuaneRen.MP2003.Globals
{
    /// <summary>
    /// Names, prefixes, task types and permission objects of the document types.
    /// </summary>
    public static class DocumentHelper
    {
        /// <summary>ID of the unknown article, pack and unit (never a database row).</summary>
        public const int UnknownID = -1;

        /// <summary>A readable name of the document type.</summary>
        public static string GetDocName(DocumentType docType)
        {
            // A value cast from an int outside the enum, such as (DocumentType)18, matches no case
            // and throws instead of returning an empty name.
            switch (docType)
            {
                case DocumentType.Invoice: return "Invoice";
                case DocumentType.ReceiptInventory: return "Receipt inventory";
                case DocumentType.LossInventory: return "Loss inventory";
                case DocumentType.DiscardingCertificate: return "Discarding certificate";
                case DocumentType.DelReq: return "Delivery request";
                case DocumentType.DelReqResp: return "Delivery request response";
                case DocumentType.PaymentOrder: return "Payment order";
                case DocumentType.BillToPay: return "Bill to pay";
                // RequestPaymentOrder is shown as "Expenditure", matching its permission object
                // Expenditure and its task type ExpenditureTask.
                case DocumentType.RequestPaymentOrder: return "Expenditure";
                case DocumentType.TaxBill: return "Tax bill";
                case DocumentType.RelocationFrom: return "Relocation (dispatch)";
                case DocumentType.RelocationTo: return "Relocation (receipt)";
                case DocumentType.ExpenditureRefund: return "Expenditure refund";
                case DocumentType.ExpenditureReturn: return "Expenditure return";
                case DocumentType.CashInOrder: return "Cash-in order";
                case DocumentType.CashOutOrder: return "Cash-out order";
                case DocumentType.ExpenditureTask: return "Expenditure task";
                default: throw new ArgumentException(CultureStrings.UnknownDocType);
            }
        }

        /// <summary>A short prefix of the document type (e.g. for task codes).</summary>
        public static string GetDocPrefix(DocumentType docType)
        {
            // All seventeen prefixes differ, so a prefix names exactly one type; PO has two
            // letters and every other prefix has three.
            switch (docType)
            {
                case DocumentType.Invoice: return "INV";
                case DocumentType.ReceiptInventory: return "RCI";
                case DocumentType.LossInventory: return "LSI";
                case DocumentType.DiscardingCertificate: return "DSC";
                case DocumentType.DelReq: return "DRQ";
                case DocumentType.DelReqResp: return "DRR";
                case DocumentType.PaymentOrder: return "PO";
                case DocumentType.BillToPay: return "BTP";
                case DocumentType.RequestPaymentOrder: return "EXP";
                case DocumentType.TaxBill: return "TXB";
                case DocumentType.RelocationFrom: return "RLF";
                case DocumentType.RelocationTo: return "RLT";
                case DocumentType.ExpenditureRefund: return "EXF";
                case DocumentType.ExpenditureReturn: return "EXR";
                case DocumentType.CashInOrder: return "CIO";
                case DocumentType.CashOutOrder: return "COO";
                case DocumentType.ExpenditureTask: return "EXT";
                default: throw new ArgumentException(CultureStrings.UnknownDocType);
            }
        }

        /// <summary>True for a task document type.</summary>
        public static bool IsTaskDocument(DocumentType docType)
        {
            // Only ExpenditureTask counts as a task type, and it is also the one value
            // GetTaskDocType can return, so IsTaskDocument(GetTaskDocType(RequestPaymentOrder)) is
            // true.
            return docType == DocumentType.ExpenditureTask;
        }

        /// <summary>The task document type of a parent document type.</summary>
        public static DocumentType GetTaskDocType(DocumentType parentDocType)
        {
            // Only an expenditure hands out tasks; every other parent type throws, including
            // ExpenditureTask itself, so a task cannot have its own task type.
            if (parentDocType == DocumentType.RequestPaymentOrder)
                return DocumentType.ExpenditureTask;
            throw new ArgumentException(CultureStrings.UnknownDocType);
        }

        /// <summary>The permission object of the document type's family.</summary>
        public static PermissionObject ConvertToPermissionObject(DocumentType docType)
        {
            // Paired types share one object, so a right on it covers both sides: ReceiptInventory
            // and LossInventory map to Inventory, DelReq and DelReqResp to DeliveryOrder,
            // RelocationFrom and RelocationTo to Relocation, and ExpenditureRefund and
            // ExpenditureReturn to ExpenditureRefund.
            switch (docType)
            {
                case DocumentType.Invoice: return PermissionObject.Invoice;
                case DocumentType.ReceiptInventory:
                case DocumentType.LossInventory: return PermissionObject.Inventory;
                case DocumentType.DiscardingCertificate: return PermissionObject.DiscardingCertificate;
                case DocumentType.DelReq:
                case DocumentType.DelReqResp: return PermissionObject.DeliveryOrder;
                // PaymentOrder maps to the object named BillPaid, not to one of its own name.
                case DocumentType.PaymentOrder: return PermissionObject.BillPaid;
                case DocumentType.BillToPay: return PermissionObject.BillToPay;
                case DocumentType.RequestPaymentOrder: return PermissionObject.Expenditure;
                case DocumentType.TaxBill: return PermissionObject.TaxBill;
                case DocumentType.RelocationFrom:
                case DocumentType.RelocationTo: return PermissionObject.Relocation;
                case DocumentType.ExpenditureRefund:
                case DocumentType.ExpenditureReturn: return PermissionObject.ExpenditureRefund;
                case DocumentType.CashInOrder: return PermissionObject.CashInOrder;
                case DocumentType.CashOutOrder: return PermissionObject.CashOutOrder;
                case DocumentType.ExpenditureTask: return PermissionObject.ExpenditureTask;
                default: throw new ArgumentException(CultureStrings.UnknownDocType);
            }
        }
    }
}
