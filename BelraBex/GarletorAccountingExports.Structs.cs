/*
 * Declares the nested enums and mutable value-type structs that hold payment, ledger-mapping,
 * balance, invoice and link data for the partial accounting export class, with no behaviour of
 * their own. Being nested and mostly private, these types can only be used from inside that class.
 * Being structs, they are copied field by field on assignment, but any List fields inside a copy
 * still refer to the same list.
 */
using System;
using Infrastructure.Common.Structs;
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Numbering starts at 1, so default(PaymentMethods), which is 0, matches no named member.
        /// </summary>
        private enum PaymentMethods
        {
            Cash        = 1,
            Cheque      = 2,
            CreditCard  = 3,
            EFT         = 4,
            SnapScan    = 5,
            ZappperCC   = 6,
            ZapperEFT   = 7,
            APartyZiGoMoGo = 8
        }
        
        /// <summary>
        /// This is the only public struct here, so code outside the class can build and read these
        /// mappings; a new instance has every int at 0, strings null and InternalGuid null.
        /// </summary>
        public struct PastelMapping
        {

            public long Pastel_InternalID;
            public Guid? InternalGuid;
            public string GLAccount;
            public string GLAccountDescription;
            public int PaymentTypeID;
            public int ExpenseTypeID;

            public int ProductID;
            public int Purchase_ProductID;
            public int LevyID;
            public int CategoryID;
            public int SubCategoryID;
            public int Purchase_CategoryID;
            public int Purchase_SubCategoryID;
            public int PosRevenueID;

            public int RefundBankCtrlID;
            public int RefundPayTypeID;
            public int Transtype;
            public TransactionSource Source;

        }

        /// <summary>
        /// TaxPerc is a double while Amount and AmountExcl are decimals, so any arithmetic mixing
        /// them needs an explicit cast.
        /// </summary>
        private struct SupplierItem
        {
            public string OrderNumber;
            public string GLAccount;
            public string GLDescription;
            public double TaxPerc;
            public decimal Amount;
            public decimal AmountExcl;
            public Guid? InternalGuid;
            public int Pastel_InternalID;
            public int TaxID;
            public string TaxInternalCode;
        }
        /// <summary>
        /// Copying this struct copies the Transactions reference, so adding to a copy's list
        /// changes the same list the original sees. A default instance has a null Transactions and
        /// a Tax pair of (0, 0.0).
        /// </summary>
        private struct BalanceStruct
        {
            public List<AccountingTransStruct> Transactions;
            public string GLCode;
            public KeyValuePair<int,double> Tax;
            public bool IsExpenseType;
            public bool IsDeposit;
            public bool ExcludeOthers;
            public ReportAccountingType AccountingType;
            public int ReconID;
            public DateTime CloseDate;
            public bool PaymentsMade;
            public bool Invoiced;
            public bool AllTaxes;
            public bool IsLevies;
            public bool IsCreditNotes;
            public bool IsReturns;
            public int PosRevenueID;
            public bool IsPayment;
            public bool IsAccom;
            public bool IsCancellationFee;
        }
        private struct InvDetail
        {
            public int InvoiceID;
            public int Pastel_ExportID;
        }

        /// <summary>
        /// Both is 3, the bitwise OR of Print (1) and Email (2).
        /// </summary>
        private enum CommunicationMethod
        {
            None    = 0,
            Print   = 1,
            Email   = 2, 
            Both    = 3
        }

        /// <summary>
        /// ObjList and PayObjList start as null and must be assigned before any item is added.
        /// </summary>
        private struct AccountingTaskStruct
        {
            public bool Success;
            public string Message;
            public List<JObject> ObjList;
            public List<JObject> PayObjList;
        }


        /// <summary>
        /// Unset ints are 0 and InternalGuid is null in a default instance, so 0 and null are the
        /// values seen for any field that was never filled.
        /// </summary>
        private struct AddLinkStruct
        {
            public bool IsTax;
            public bool IsDeposit;
            public string UpdateFieldName;
            public long Pastel_InternalID;
            public int TaxID;
            public int InvoiceID;
            public int AccountID;
            public int ContactID;
            public int ReservationID;
            public int TransactionID;
            public string GLAccount;
            public string OrderNumber;
            public int GRV_CreditNoteID;
            public int Link_TransactionID;
            public Guid? InternalGuid;
            public int Post_InvoiceID;
            public int CloseID;
            public string InternalCode;
            public int ProductID;
            public int CategoryID;
            public int SubCategoryID;
            public int Purchase_ProductID;
            public int Purchase_CategoryID;
            public int Purchase_SubCategoryID;
            public int LevyID;
            public int ExpenseTypeID;
            public int PaymentTypeID;
            public int PosRevenueID;
        }
    }
}
