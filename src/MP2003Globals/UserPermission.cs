/*
 * Permission is a set of bit flags in which each right has its own bit, so one stored value holds
 * several rights; for example, 129 is Create plus Close. PermissionObject names the document
 * family a right applies to.
 */
using System;

namespace QuaneRen.MP2003.Globals.UserPermission
{
    /// <summary>Rights on an object (bit flags of SAUSERPVG.SAUSERPVGVALUE).</summary>
    [Flags]
    public enum Permission
    {
        /// <summary>
        /// The thirteen values are the powers of two from 1 to 4096, so a check such as (value
        /// &amp; Permission.Close) != 0 tests a single right.
        /// </summary>
        Create = 1,
        DocModify = 2,
        EditDoc = 4,
        Edit = 8,
        DocDelete = 16,
        DocMarkDelete = 32,
        DocRestore = 64,
        Close = 128,
        Remove = 256,
        SpecialGroupClient1 = 512,
        TaskCreate = 1024,
        TaskDelete = 2048,
        TaskManagment = 4096
    }

    /// <summary>Objects rights are granted on, one per document family (SAUSERPVG.SAUSERPVGKEY).</summary>
    public enum PermissionObject
    {
        Invoice = 1,
        Inventory = 2,
        DiscardingCertificate = 3,
        DeliveryOrder = 4,
        BillPaid = 5,
        BillToPay = 6,
        Expenditure = 7,
        TaxBill = 8,
        Relocation = 9,
        ExpenditureRefund = 10,
        CashInOrder = 11,
        CashOutOrder = 12,
        ExpenditureTask = 13
    }
}
