/*
 * Expands one cashup sub-row into the detail transaction lines shown beneath it. The single static
 * method reads the sub-row's tag description and picks the matching source list or lists from its
 * display data. It turns each source item into a new TransCashupItem carrying a tag, dates,
 * reference fields, amounts and a fore colour name. Most blocks fire only on one fixed description
 * such as "Expenses" or "Posted Payments". The charged category blocks match against name lists
 * held on the sub-row, and the payment and refund blocks also filter on the tag's payment type.
 * Every block appends to one shared list, which is returned empty when nothing matches.
 */
using System.Security.Cryptography;
using BelraBex;

using System.Collections.Generic;
using Newtonsoft.Json;

namespace BelraBex
{
	public partial class Cashup
	{
		/// <summary>
		/// Builds the detail rows for one sub-row and returns a new list on each call; the input is
		/// only read. No block reads another block's output, so the result order is the order of
		/// the if blocks below, then the source list order within each block.
		/// </summary>
		public static List<Infrastructure.Common.Structs.TransCashupItem> PrintCashupTransSubItemData(Infrastructure.Common.Structs.CashupSubRowPostingData pSubRowData)
		{
			// Collects every generated row. It is still returned, empty, when the description
			// matches no block or the chosen source list is null or empty, so the caller gets a
			// list rather than null.
			List<Infrastructure.Common.Structs.TransCashupItem> lTransItems = new List<Infrastructure.Common.Structs.TransCashupItem>();
			// Shared by every block, but each iteration assigns a new instance before setting
			// fields, so rows added earlier keep their own values.
			Infrastructure.Common.Structs.TransCashupItem lTransItem;
			if (pSubRowData.Tag.Description == pSubRowData.Tag.Description)
			{
				// Plain sales rows need a non-null, non-empty sales list and a tag description of
				// exactly "Sales". String equality here is ordinal and case-sensitive, so "sales"
				// or "Sales " matches nothing.
				if (pSubRowData.DisplayData.Sales.Item != null && pSubRowData.DisplayData.Sales.Item.Count > 0 && pSubRowData.Tag.Description == "Sales")
				{
					for (int lLoop = 0; lLoop < pSubRowData.DisplayData.Sales.Item.Count; lLoop++)
					{
						// The tag type is tested inside the loop. With description "Sales" but any
						// pType other than Sales, the loop walks every item and adds no row.
						if (pSubRowData.Tag.pType == Infrastructure.Common.Enums.CashupTranType.Sales)
						{
							// A new row object per item, so no row shares field storage with
							// another.
							lTransItem = new Infrastructure.Common.Structs.TransCashupItem();
							// The capture date always gets a two-space prefix, even when the
							// item's date is empty or null, because concatenating either with the
							// prefix still yields the two spaces. Every block below builds
							// CaptDate the same way.
							lTransItem.CaptDate = "  " + (pSubRowData.DisplayData.Sales.Item[lLoop].CaptDate != "" ? pSubRowData.DisplayData.Sales.Item[lLoop].CaptDate : string.Empty);
							// A new tag is built for each row, so no two rows end up with the same
							// tag instance.
							Infrastructure.Common.Structs.TransTagStruct ltag = new Infrastructure.Common.Structs.TransTagStruct();
							// The row tag text joins the sub-row description and the item's
							// transaction ID, for example "Sales" and 1042 give "Sales - 1042".
							// Every block builds its tag text this way from its own description.
							ltag.Description = pSubRowData.Tag.Description + " - " + pSubRowData.DisplayData.Sales.Item[lLoop].TransactionID;
							// Reversal items are tagged Reversal and all others Sales, so pType
							// alone tells a reversed sale from a normal one.
							ltag.pType = pSubRowData.DisplayData.Sales.Item[lLoop].IsReversal ? Infrastructure.Common.Enums.CashupTranType.Reversal : Infrastructure.Common.Enums.CashupTranType.Sales;
							// The account ID is carried only in the tag, not in a row field, so
							// anything acting on a selected row reads it from Tag.
							ltag.AccountID = pSubRowData.DisplayData.Sales.Item[lLoop].AccountID;
							lTransItem.Tag = ltag;
							// Effective date, bank date, reservation, table and invoice all go
							// through the same non-empty test, and in each case the row receives
							// the item's own value unchanged.
							lTransItem.EffDate = pSubRowData.DisplayData.Sales.Item[lLoop].EffDate != "" ? pSubRowData.DisplayData.Sales.Item[lLoop].EffDate : string.Empty;
							lTransItem.BankDate = pSubRowData.DisplayData.Sales.Item[lLoop].BankDate != "" ? pSubRowData.DisplayData.Sales.Item[lLoop].BankDate : string.Empty;
							lTransItem.ReservationID = pSubRowData.DisplayData.Sales.Item[lLoop].ReservationID != "" ? pSubRowData.DisplayData.Sales.Item[lLoop].ReservationID : string.Empty;
							lTransItem.Table = pSubRowData.DisplayData.Sales.Item[lLoop].Table != "" ? pSubRowData.DisplayData.Sales.Item[lLoop].Table : string.Empty;
							lTransItem.Invoice = pSubRowData.DisplayData.Sales.Item[lLoop].Invoice != "" ? pSubRowData.DisplayData.Sales.Item[lLoop].Invoice : string.Empty;
							// Product name, comments, both amounts, currency symbol, guest and
							// user fields are passed through unchanged in this block; only the two
							// posted sales blocks change an amount.
							lTransItem.ProductName = pSubRowData.DisplayData.Sales.Item[lLoop].ProductName;
							lTransItem.DescriptionComments = pSubRowData.DisplayData.Sales.Item[lLoop].DescriptionComments;
							// For an item with Amount 120 and ForexAmount 8, the row shows 120 and
							// 8 next to the item's ForexCurrSymbol.
							lTransItem.Amount = pSubRowData.DisplayData.Sales.Item[lLoop].Amount;
							lTransItem.ForexCurrSymbol = pSubRowData.DisplayData.Sales.Item[lLoop].ForexCurrSymbol;
							lTransItem.ForexAmount = pSubRowData.DisplayData.Sales.Item[lLoop].ForexAmount;
							lTransItem.Guest = pSubRowData.DisplayData.Sales.Item[lLoop].Guest;
							lTransItem.UserName = pSubRowData.DisplayData.Sales.Item[lLoop].UserName;
							lTransItem.OriginalUser = pSubRowData.DisplayData.Sales.Item[lLoop].OriginalUser;
							// Colours are plain name strings. A reversal is "Red" in every block.
							// Otherwise the colour marks the kind of row: green for sales, orange
							// for expense-like rows, purple for returns, and blue for payments and
							// refunds.
							lTransItem.ForeColor = pSubRowData.DisplayData.Sales.Item[lLoop].IsReversal ? "Red" : "Green";
							// Rows are appended in source order, so the output keeps the order of
							// the sales list.
							lTransItems.Add(lTransItem);
						}
					}
				}
				// Charged category rows come from the same sales list. Each name in
				// ChargedCategoryNames that equals the tag description selects the sales items
				// whose Category equals that name. A name listed twice adds its matching rows
				// twice.
				if (pSubRowData.ChargedCategoryNames != null && pSubRowData.ChargedCategoryNames.Count > 0)
				{
					foreach (string item in pSubRowData.ChargedCategoryNames)
					{
						// The sales list is checked again for each name. With a null or empty
						// list, no name adds anything.
						if (pSubRowData.DisplayData.Sales.Item != null && pSubRowData.DisplayData.Sales.Item.Count > 0 && pSubRowData.Tag.Description == item)
						{
							// Each matching name scans the whole sales list, so the work grows
							// with the number of names times the number of items.
							for (int lLoop = 0; lLoop < pSubRowData.DisplayData.Sales.Item.Count; lLoop++)
							{
								// Category matching is exact and case-sensitive. Unlike the plain
								// sales block, there is no check on the tag's pType here.
								if (item == pSubRowData.DisplayData.Sales.Item[lLoop].Category)
								{
									lTransItem = new Infrastructure.Common.Structs.TransCashupItem();
									lTransItem.CaptDate = "  " + (pSubRowData.DisplayData.Sales.Item[lLoop].CaptDate != "" ? pSubRowData.DisplayData.Sales.Item[lLoop].CaptDate : string.Empty);
									Infrastructure.Common.Structs.TransTagStruct ltag = new Infrastructure.Common.Structs.TransTagStruct();
									// The tag description here equals the category name, so
									// category "Drinks" with transaction 7 gives "Drinks - 7".
									ltag.Description = pSubRowData.Tag.Description + " - " + pSubRowData.DisplayData.Sales.Item[lLoop].TransactionID;
									// Same rule as plain sales: Reversal for reversed items, Sales
									// otherwise.
									ltag.pType = pSubRowData.DisplayData.Sales.Item[lLoop].IsReversal ? Infrastructure.Common.Enums.CashupTranType.Reversal : Infrastructure.Common.Enums.CashupTranType.Sales;
									ltag.AccountID = pSubRowData.DisplayData.Sales.Item[lLoop].AccountID;
									lTransItem.Tag = ltag;
									lTransItem.EffDate = pSubRowData.DisplayData.Sales.Item[lLoop].EffDate != "" ? pSubRowData.DisplayData.Sales.Item[lLoop].EffDate : string.Empty;
									lTransItem.BankDate = pSubRowData.DisplayData.Sales.Item[lLoop].BankDate != "" ? pSubRowData.DisplayData.Sales.Item[lLoop].BankDate : string.Empty;
									lTransItem.ReservationID = pSubRowData.DisplayData.Sales.Item[lLoop].ReservationID != "" ? pSubRowData.DisplayData.Sales.Item[lLoop].ReservationID : string.Empty;
									lTransItem.Table = pSubRowData.DisplayData.Sales.Item[lLoop].Table != "" ? pSubRowData.DisplayData.Sales.Item[lLoop].Table : string.Empty;
									lTransItem.Invoice = pSubRowData.DisplayData.Sales.Item[lLoop].Invoice != "" ? pSubRowData.DisplayData.Sales.Item[lLoop].Invoice : string.Empty;
									lTransItem.ProductName = pSubRowData.DisplayData.Sales.Item[lLoop].ProductName;
									lTransItem.DescriptionComments = pSubRowData.DisplayData.Sales.Item[lLoop].DescriptionComments;
									lTransItem.Amount = pSubRowData.DisplayData.Sales.Item[lLoop].Amount;
									lTransItem.ForexCurrSymbol = pSubRowData.DisplayData.Sales.Item[lLoop].ForexCurrSymbol;
									lTransItem.ForexAmount = pSubRowData.DisplayData.Sales.Item[lLoop].ForexAmount;
									lTransItem.Guest = pSubRowData.DisplayData.Sales.Item[lLoop].Guest;
									lTransItem.UserName = pSubRowData.DisplayData.Sales.Item[lLoop].UserName;
									lTransItem.OriginalUser = pSubRowData.DisplayData.Sales.Item[lLoop].OriginalUser;
									// Category rows use the same green-or-red colouring as plain
									// sales rows.
									lTransItem.ForeColor = pSubRowData.DisplayData.Sales.Item[lLoop].IsReversal ? "Red" : "Green";
									lTransItems.Add(lTransItem);
								}
							}
						}
					}
				}
				// Expense rows take every item in the expenses list, with no category or type
				// filter, when the description is exactly "Expenses".
				if (pSubRowData.DisplayData.Expenses.Item != null && pSubRowData.DisplayData.Expenses.Item.Count > 0 && pSubRowData.Tag.Description == "Expenses")
				{
					for (int lLoop = 0; lLoop < pSubRowData.DisplayData.Expenses.Item.Count; lLoop++)
					{
						lTransItem = new Infrastructure.Common.Structs.TransCashupItem();
						lTransItem.CaptDate = "  " + (pSubRowData.DisplayData.Expenses.Item[lLoop].CaptDate != "" ? pSubRowData.DisplayData.Expenses.Item[lLoop].CaptDate : string.Empty);
						Infrastructure.Common.Structs.TransTagStruct ltag = new Infrastructure.Common.Structs.TransTagStruct();
						ltag.Description = pSubRowData.Tag.Description + " - " + pSubRowData.DisplayData.Expenses.Item[lLoop].TransactionID;
						// Non-reversal expenses are tagged Expense, reversed ones Reversal.
						ltag.pType = pSubRowData.DisplayData.Expenses.Item[lLoop].IsReversal ? Infrastructure.Common.Enums.CashupTranType.Reversal : Infrastructure.Common.Enums.CashupTranType.Expense;
						ltag.AccountID = pSubRowData.DisplayData.Expenses.Item[lLoop].AccountID;
						lTransItem.Tag = ltag;
						lTransItem.EffDate = pSubRowData.DisplayData.Expenses.Item[lLoop].EffDate != "" ? pSubRowData.DisplayData.Expenses.Item[lLoop].EffDate : string.Empty;
						lTransItem.BankDate = pSubRowData.DisplayData.Expenses.Item[lLoop].BankDate != "" ? pSubRowData.DisplayData.Expenses.Item[lLoop].BankDate : string.Empty;
						lTransItem.ReservationID = pSubRowData.DisplayData.Expenses.Item[lLoop].ReservationID != "" ? pSubRowData.DisplayData.Expenses.Item[lLoop].ReservationID : string.Empty;
						lTransItem.Table = pSubRowData.DisplayData.Expenses.Item[lLoop].Table != "" ? pSubRowData.DisplayData.Expenses.Item[lLoop].Table : string.Empty;
						lTransItem.Invoice = pSubRowData.DisplayData.Expenses.Item[lLoop].Invoice != "" ? pSubRowData.DisplayData.Expenses.Item[lLoop].Invoice : string.Empty;
						lTransItem.ProductName = pSubRowData.DisplayData.Expenses.Item[lLoop].ProductName;
						lTransItem.DescriptionComments = pSubRowData.DisplayData.Expenses.Item[lLoop].DescriptionComments;
						// Expense amounts keep the sign they were stored with.
						lTransItem.Amount = pSubRowData.DisplayData.Expenses.Item[lLoop].Amount;
						lTransItem.ForexAmount = pSubRowData.DisplayData.Expenses.Item[lLoop].ForexAmount;
						lTransItem.ForexCurrSymbol = pSubRowData.DisplayData.Expenses.Item[lLoop].ForexCurrSymbol;
						lTransItem.Guest = pSubRowData.DisplayData.Expenses.Item[lLoop].Guest;
						lTransItem.UserName = pSubRowData.DisplayData.Expenses.Item[lLoop].UserName;
						lTransItem.OriginalUser = pSubRowData.DisplayData.Expenses.Item[lLoop].OriginalUser;
						// Orange for normal expenses, red for reversals.
						lTransItem.ForeColor = pSubRowData.DisplayData.Expenses.Item[lLoop].IsReversal ? "Red" : "Orange";
						lTransItems.Add(lTransItem);
					}
				}
				// Return rows work like the expense block, but are tagged Return and coloured
				// purple unless reversed.
				if (pSubRowData.DisplayData.Returns.Item != null && pSubRowData.DisplayData.Returns.Item.Count > 0 && pSubRowData.Tag.Description == "Returns")
				{
					for (int lLoop = 0; lLoop < pSubRowData.DisplayData.Returns.Item.Count; lLoop++)
					{
						lTransItem = new Infrastructure.Common.Structs.TransCashupItem();
						lTransItem.CaptDate = "  " + (pSubRowData.DisplayData.Returns.Item[lLoop].CaptDate != "" ? pSubRowData.DisplayData.Returns.Item[lLoop].CaptDate : string.Empty);
						Infrastructure.Common.Structs.TransTagStruct ltag = new Infrastructure.Common.Structs.TransTagStruct();
						ltag.Description = pSubRowData.Tag.Description + " - " + pSubRowData.DisplayData.Returns.Item[lLoop].TransactionID;
						// Non-reversal returns get their own Return type, unlike gratuities and
						// commissions, which share Expense.
						ltag.pType = pSubRowData.DisplayData.Returns.Item[lLoop].IsReversal ? Infrastructure.Common.Enums.CashupTranType.Reversal : Infrastructure.Common.Enums.CashupTranType.Return;
						ltag.AccountID = pSubRowData.DisplayData.Returns.Item[lLoop].AccountID;
						lTransItem.Tag = ltag;
						lTransItem.EffDate = pSubRowData.DisplayData.Returns.Item[lLoop].EffDate != "" ? pSubRowData.DisplayData.Returns.Item[lLoop].EffDate : string.Empty;
						lTransItem.BankDate = pSubRowData.DisplayData.Returns.Item[lLoop].BankDate != "" ? pSubRowData.DisplayData.Returns.Item[lLoop].BankDate : string.Empty;
						lTransItem.ReservationID = pSubRowData.DisplayData.Returns.Item[lLoop].ReservationID != "" ? pSubRowData.DisplayData.Returns.Item[lLoop].ReservationID : string.Empty;
						lTransItem.Table = pSubRowData.DisplayData.Returns.Item[lLoop].Table != "" ? pSubRowData.DisplayData.Returns.Item[lLoop].Table : string.Empty;
						lTransItem.Invoice = pSubRowData.DisplayData.Returns.Item[lLoop].Invoice != "" ? pSubRowData.DisplayData.Returns.Item[lLoop].Invoice : string.Empty;
						lTransItem.ProductName = pSubRowData.DisplayData.Returns.Item[lLoop].ProductName;
						lTransItem.DescriptionComments = pSubRowData.DisplayData.Returns.Item[lLoop].DescriptionComments;
						// Return amounts are passed through unchanged, whatever sign the source
						// holds.
						lTransItem.Amount = pSubRowData.DisplayData.Returns.Item[lLoop].Amount;
						lTransItem.ForexAmount = pSubRowData.DisplayData.Returns.Item[lLoop].ForexAmount;
						lTransItem.ForexCurrSymbol = pSubRowData.DisplayData.Returns.Item[lLoop].ForexCurrSymbol;
						lTransItem.Guest = pSubRowData.DisplayData.Returns.Item[lLoop].Guest;
						lTransItem.UserName = pSubRowData.DisplayData.Returns.Item[lLoop].UserName;
						lTransItem.OriginalUser = pSubRowData.DisplayData.Returns.Item[lLoop].OriginalUser;
						lTransItem.ForeColor = pSubRowData.DisplayData.Returns.Item[lLoop].IsReversal ? "Red" : "Purple";
						lTransItems.Add(lTransItem);
					}
				}
				// Gratuity rows come from their own list but are tagged Expense. By pType alone a
				// gratuity row cannot be told from an expense row; its tag text still starts with
				// "Gratuities".
				if (pSubRowData.DisplayData.Gratuities.Item != null && pSubRowData.DisplayData.Gratuities.Item.Count > 0 && pSubRowData.Tag.Description == "Gratuities")
				{
					for (int lLoop = 0; lLoop < pSubRowData.DisplayData.Gratuities.Item.Count; lLoop++)
					{
						lTransItem = new Infrastructure.Common.Structs.TransCashupItem();
						lTransItem.CaptDate = "  " + (pSubRowData.DisplayData.Gratuities.Item[lLoop].CaptDate != "" ? pSubRowData.DisplayData.Gratuities.Item[lLoop].CaptDate : string.Empty);
						Infrastructure.Common.Structs.TransTagStruct ltag = new Infrastructure.Common.Structs.TransTagStruct();
						ltag.Description = pSubRowData.Tag.Description + " - " + pSubRowData.DisplayData.Gratuities.Item[lLoop].TransactionID;
						// Expense, not a dedicated gratuity type, for non-reversal gratuities.
						ltag.pType = pSubRowData.DisplayData.Gratuities.Item[lLoop].IsReversal ? Infrastructure.Common.Enums.CashupTranType.Reversal : Infrastructure.Common.Enums.CashupTranType.Expense;
						ltag.AccountID = pSubRowData.DisplayData.Gratuities.Item[lLoop].AccountID;
						lTransItem.Tag = ltag;
						lTransItem.EffDate = pSubRowData.DisplayData.Gratuities.Item[lLoop].EffDate != "" ? pSubRowData.DisplayData.Gratuities.Item[lLoop].EffDate : string.Empty;
						lTransItem.BankDate = pSubRowData.DisplayData.Gratuities.Item[lLoop].BankDate != "" ? pSubRowData.DisplayData.Gratuities.Item[lLoop].BankDate : string.Empty;
						lTransItem.ReservationID = pSubRowData.DisplayData.Gratuities.Item[lLoop].ReservationID != "" ? pSubRowData.DisplayData.Gratuities.Item[lLoop].ReservationID : string.Empty;
						lTransItem.Table = pSubRowData.DisplayData.Gratuities.Item[lLoop].Table != "" ? pSubRowData.DisplayData.Gratuities.Item[lLoop].Table : string.Empty;
						lTransItem.Invoice = pSubRowData.DisplayData.Gratuities.Item[lLoop].Invoice != "" ? pSubRowData.DisplayData.Gratuities.Item[lLoop].Invoice : string.Empty;
						lTransItem.ProductName = pSubRowData.DisplayData.Gratuities.Item[lLoop].ProductName;
						lTransItem.DescriptionComments = pSubRowData.DisplayData.Gratuities.Item[lLoop].DescriptionComments;
						lTransItem.Amount = pSubRowData.DisplayData.Gratuities.Item[lLoop].Amount;
						lTransItem.ForexCurrSymbol = pSubRowData.DisplayData.Gratuities.Item[lLoop].ForexCurrSymbol;
						lTransItem.ForexAmount = pSubRowData.DisplayData.Gratuities.Item[lLoop].ForexAmount;
						lTransItem.Guest = pSubRowData.DisplayData.Gratuities.Item[lLoop].Guest;
						lTransItem.UserName = pSubRowData.DisplayData.Gratuities.Item[lLoop].UserName;
						lTransItem.OriginalUser = pSubRowData.DisplayData.Gratuities.Item[lLoop].OriginalUser;
						// Orange like expenses, red when reversed.
						lTransItem.ForeColor = pSubRowData.DisplayData.Gratuities.Item[lLoop].IsReversal ? "Red" : "Orange";
						lTransItems.Add(lTransItem);
					}
				}
				// Employee commission rows also use Expense tagging and orange colouring. The
				// description must be exactly "Employee Commissions", with the space and capitals.
				if (pSubRowData.DisplayData.EmployeeCommissions.Item != null && pSubRowData.DisplayData.EmployeeCommissions.Item.Count > 0 && pSubRowData.Tag.Description == "Employee Commissions")
				{
					for (int lLoop = 0; lLoop < pSubRowData.DisplayData.EmployeeCommissions.Item.Count; lLoop++)
					{
						lTransItem = new Infrastructure.Common.Structs.TransCashupItem();
						lTransItem.CaptDate = "  " + (pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].CaptDate != "" ? pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].CaptDate : string.Empty);
						Infrastructure.Common.Structs.TransTagStruct ltag = new Infrastructure.Common.Structs.TransTagStruct();
						ltag.Description = pSubRowData.Tag.Description + " - " + pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].TransactionID;
						// Non-reversal commissions are tagged Expense, the same as gratuities and
						// expenses.
						ltag.pType = pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].IsReversal ? Infrastructure.Common.Enums.CashupTranType.Reversal : Infrastructure.Common.Enums.CashupTranType.Expense;
						ltag.AccountID = pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].AccountID;
						lTransItem.Tag = ltag;
						lTransItem.EffDate = pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].EffDate != "" ? pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].EffDate : string.Empty;
						lTransItem.BankDate = pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].BankDate != "" ? pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].BankDate : string.Empty;
						lTransItem.ReservationID = pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].ReservationID != "" ? pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].ReservationID : string.Empty;
						lTransItem.Table = pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].Table != "" ? pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].Table : string.Empty;
						lTransItem.Invoice = pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].Invoice != "" ? pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].Invoice : string.Empty;
						lTransItem.ProductName = pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].ProductName;
						lTransItem.DescriptionComments = pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].DescriptionComments;
						lTransItem.Amount = pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].Amount;
						lTransItem.ForexCurrSymbol = pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].ForexCurrSymbol;
						lTransItem.ForexAmount = pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].ForexAmount;
						lTransItem.Guest = pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].Guest;
						lTransItem.UserName = pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].UserName;
						lTransItem.OriginalUser = pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].OriginalUser;
						lTransItem.ForeColor = pSubRowData.DisplayData.EmployeeCommissions.Item[lLoop].IsReversal ? "Red" : "Orange";
						lTransItems.Add(lTransItem);
					}
				}
				// Posted sales rows take every item from the posted sales list when the
				// description is exactly "Posted Sales".
				if (pSubRowData.DisplayData.PostedSales.Item != null && pSubRowData.DisplayData.PostedSales.Item.Count > 0 && pSubRowData.Tag.Description == "Posted Sales")
				{
					for (int lLoop = 0; lLoop < pSubRowData.DisplayData.PostedSales.Item.Count; lLoop++)
					{
						lTransItem = new Infrastructure.Common.Structs.TransCashupItem();
						lTransItem.CaptDate = "  " + (pSubRowData.DisplayData.PostedSales.Item[lLoop].CaptDate != "" ? pSubRowData.DisplayData.PostedSales.Item[lLoop].CaptDate : string.Empty);
						Infrastructure.Common.Structs.TransTagStruct ltag = new Infrastructure.Common.Structs.TransTagStruct();
						ltag.Description = pSubRowData.Tag.Description + " - " + pSubRowData.DisplayData.PostedSales.Item[lLoop].TransactionID;
						// Every item here is tagged Sales, reversal or not, while the colour below
						// still turns red for reversals. The charged posted category block further
						// down tags reversals as Reversal instead.
						ltag.pType = Infrastructure.Common.Enums.CashupTranType.Sales;
						ltag.AccountID = pSubRowData.DisplayData.PostedSales.Item[lLoop].AccountID;
						lTransItem.Tag = ltag;
						lTransItem.EffDate = pSubRowData.DisplayData.PostedSales.Item[lLoop].EffDate != "" ? pSubRowData.DisplayData.PostedSales.Item[lLoop].EffDate : string.Empty;
						lTransItem.BankDate = pSubRowData.DisplayData.PostedSales.Item[lLoop].BankDate != "" ? pSubRowData.DisplayData.PostedSales.Item[lLoop].BankDate : string.Empty;
						lTransItem.ReservationID = pSubRowData.DisplayData.PostedSales.Item[lLoop].ReservationID != "" ? pSubRowData.DisplayData.PostedSales.Item[lLoop].ReservationID : string.Empty;
						lTransItem.Table = pSubRowData.DisplayData.PostedSales.Item[lLoop].Table != "" ? pSubRowData.DisplayData.PostedSales.Item[lLoop].Table : string.Empty;
						lTransItem.Invoice = pSubRowData.DisplayData.PostedSales.Item[lLoop].Invoice != "" ? pSubRowData.DisplayData.PostedSales.Item[lLoop].Invoice : string.Empty;
						lTransItem.ProductName = pSubRowData.DisplayData.PostedSales.Item[lLoop].ProductName;
						lTransItem.DescriptionComments = pSubRowData.DisplayData.PostedSales.Item[lLoop].DescriptionComments;
						// Both amounts are negated for posted sales, so an item with Amount 150
						// and ForexAmount 10 appears as -150 and -10. A negative source amount
						// comes out positive.
						lTransItem.Amount = -pSubRowData.DisplayData.PostedSales.Item[lLoop].Amount;
						lTransItem.ForexCurrSymbol = pSubRowData.DisplayData.PostedSales.Item[lLoop].ForexCurrSymbol;
						lTransItem.ForexAmount = -pSubRowData.DisplayData.PostedSales.Item[lLoop].ForexAmount;
						lTransItem.Guest = pSubRowData.DisplayData.PostedSales.Item[lLoop].Guest;
						lTransItem.UserName = pSubRowData.DisplayData.PostedSales.Item[lLoop].UserName;
						lTransItem.OriginalUser = pSubRowData.DisplayData.PostedSales.Item[lLoop].OriginalUser;
						// Green normally and red for reversals, even though pType stays Sales.
						lTransItem.ForeColor = pSubRowData.DisplayData.PostedSales.Item[lLoop].IsReversal ? "Red" : "Green";
						lTransItems.Add(lTransItem);
					}
				}

				// Charged posted category rows are drawn from the posted sales list. A name from
				// ChargedPostedCategoryNames must equal the tag description, and items are then
				// matched against that name with its first seven characters removed.
				if (pSubRowData.ChargedPostedCategoryNames != null && pSubRowData.ChargedPostedCategoryNames.Count > 0)
				{
					// Each name is tested in turn; only names equal to the tag description reach
					// the item scan.
					foreach (string item in pSubRowData.ChargedPostedCategoryNames)
					{
						// The posted sales list must be non-null and non-empty for any name to add
						// rows.
						if (pSubRowData.DisplayData.PostedSales.Item != null && pSubRowData.DisplayData.PostedSales.Item.Count > 0 && pSubRowData.Tag.Description == item)
						{
							// Remove(0, 7) drops the first seven characters, so "abcdefgXYZ" is
							// compared as "XYZ". A name shorter than seven characters throws
							// ArgumentOutOfRangeException. A name of exactly seven leaves an empty
							// string, which matches only items whose Category is empty.
							string lItem = item.Remove(0, 7);
							for (int lLoop = 0; lLoop < pSubRowData.DisplayData.PostedSales.Item.Count; lLoop++)
							{
								// The shortened name is matched against Category exactly, while
								// the row's tag text below still uses the full, untrimmed
								// description.
								if (lItem == pSubRowData.DisplayData.PostedSales.Item[lLoop].Category)
								{
									lTransItem = new Infrastructure.Common.Structs.TransCashupItem();
									lTransItem.CaptDate = "  " + (pSubRowData.DisplayData.PostedSales.Item[lLoop].CaptDate != "" ? pSubRowData.DisplayData.PostedSales.Item[lLoop].CaptDate : string.Empty);
									Infrastructure.Common.Structs.TransTagStruct ltag = new Infrastructure.Common.Structs.TransTagStruct();
									ltag.Description = pSubRowData.Tag.Description + " - " + pSubRowData.DisplayData.PostedSales.Item[lLoop].TransactionID;
									// Unlike the plain posted sales block, reversals here are
									// tagged Reversal.
									ltag.pType = pSubRowData.DisplayData.PostedSales.Item[lLoop].IsReversal ? Infrastructure.Common.Enums.CashupTranType.Reversal : Infrastructure.Common.Enums.CashupTranType.Sales;
									ltag.AccountID = pSubRowData.DisplayData.PostedSales.Item[lLoop].AccountID;
									lTransItem.Tag = ltag;
									lTransItem.EffDate = pSubRowData.DisplayData.PostedSales.Item[lLoop].EffDate != "" ? pSubRowData.DisplayData.PostedSales.Item[lLoop].EffDate : string.Empty;
									lTransItem.BankDate = pSubRowData.DisplayData.PostedSales.Item[lLoop].BankDate != "" ? pSubRowData.DisplayData.PostedSales.Item[lLoop].BankDate : string.Empty;
									lTransItem.ReservationID = pSubRowData.DisplayData.PostedSales.Item[lLoop].ReservationID != "" ? pSubRowData.DisplayData.PostedSales.Item[lLoop].ReservationID : string.Empty;
									lTransItem.Table = pSubRowData.DisplayData.PostedSales.Item[lLoop].Table != "" ? pSubRowData.DisplayData.PostedSales.Item[lLoop].Table : string.Empty;
									lTransItem.Invoice = pSubRowData.DisplayData.PostedSales.Item[lLoop].Invoice != "" ? pSubRowData.DisplayData.PostedSales.Item[lLoop].Invoice : string.Empty;
									lTransItem.ProductName = pSubRowData.DisplayData.PostedSales.Item[lLoop].ProductName;
									lTransItem.DescriptionComments = pSubRowData.DisplayData.PostedSales.Item[lLoop].DescriptionComments;
									// Amounts are negated as in the plain posted sales block: 150
									// becomes -150.
									lTransItem.Amount = -pSubRowData.DisplayData.PostedSales.Item[lLoop].Amount;
									lTransItem.ForexCurrSymbol = pSubRowData.DisplayData.PostedSales.Item[lLoop].ForexCurrSymbol;
									// The foreign amount is flipped too, so both amounts keep the
									// same sign.
									lTransItem.ForexAmount = -pSubRowData.DisplayData.PostedSales.Item[lLoop].ForexAmount;
									lTransItem.Guest = pSubRowData.DisplayData.PostedSales.Item[lLoop].Guest;
									lTransItem.UserName = pSubRowData.DisplayData.PostedSales.Item[lLoop].UserName;
									lTransItem.OriginalUser = pSubRowData.DisplayData.PostedSales.Item[lLoop].OriginalUser;
									lTransItem.ForeColor = pSubRowData.DisplayData.PostedSales.Item[lLoop].IsReversal ? "Red" : "Green";
									lTransItems.Add(lTransItem);
								}
							}
						}
					}
				}
				// Posted expense rows copy their amounts unchanged, with no sign flip, and take
				// Expense or Reversal like unposted expenses.
				if (pSubRowData.DisplayData.PostedExpenses.Item != null && pSubRowData.DisplayData.PostedExpenses.Item.Count > 0 && pSubRowData.Tag.Description == "Posted Expenses")
				{
					for (int lLoop = 0; lLoop < pSubRowData.DisplayData.PostedExpenses.Item.Count; lLoop++)
					{
						lTransItem = new Infrastructure.Common.Structs.TransCashupItem();
						lTransItem.CaptDate = "  " + (pSubRowData.DisplayData.PostedExpenses.Item[lLoop].CaptDate != "" ? pSubRowData.DisplayData.PostedExpenses.Item[lLoop].CaptDate : string.Empty);
						Infrastructure.Common.Structs.TransTagStruct ltag = new Infrastructure.Common.Structs.TransTagStruct();
						ltag.Description = pSubRowData.Tag.Description + " - " + pSubRowData.DisplayData.PostedExpenses.Item[lLoop].TransactionID;
						ltag.AccountID = pSubRowData.DisplayData.PostedExpenses.Item[lLoop].AccountID;
						// The order of the AccountID and pType assignments makes no difference;
						// both are set before the tag is attached to the row.
						ltag.pType = pSubRowData.DisplayData.PostedExpenses.Item[lLoop].IsReversal ? Infrastructure.Common.Enums.CashupTranType.Reversal : Infrastructure.Common.Enums.CashupTranType.Expense;
						lTransItem.Tag = ltag;
						lTransItem.EffDate = pSubRowData.DisplayData.PostedExpenses.Item[lLoop].EffDate != "" ? pSubRowData.DisplayData.PostedExpenses.Item[lLoop].EffDate : string.Empty;
						lTransItem.BankDate = pSubRowData.DisplayData.PostedExpenses.Item[lLoop].BankDate != "" ? pSubRowData.DisplayData.PostedExpenses.Item[lLoop].BankDate : string.Empty;
						lTransItem.ReservationID = pSubRowData.DisplayData.PostedExpenses.Item[lLoop].ReservationID != "" ? pSubRowData.DisplayData.PostedExpenses.Item[lLoop].ReservationID : string.Empty;
						lTransItem.Table = pSubRowData.DisplayData.PostedExpenses.Item[lLoop].Table != "" ? pSubRowData.DisplayData.PostedExpenses.Item[lLoop].Table : string.Empty;
						lTransItem.Invoice = pSubRowData.DisplayData.PostedExpenses.Item[lLoop].Invoice != "" ? pSubRowData.DisplayData.PostedExpenses.Item[lLoop].Invoice : string.Empty;
						lTransItem.ProductName = pSubRowData.DisplayData.PostedExpenses.Item[lLoop].ProductName;
						lTransItem.DescriptionComments = pSubRowData.DisplayData.PostedExpenses.Item[lLoop].DescriptionComments;
						// Posted expense amounts keep their stored sign, unlike posted sales.
						lTransItem.Amount = pSubRowData.DisplayData.PostedExpenses.Item[lLoop].Amount;
						lTransItem.ForexCurrSymbol = pSubRowData.DisplayData.PostedExpenses.Item[lLoop].ForexCurrSymbol;
						lTransItem.ForexAmount = pSubRowData.DisplayData.PostedExpenses.Item[lLoop].ForexAmount;
						lTransItem.Guest = pSubRowData.DisplayData.PostedExpenses.Item[lLoop].Guest;
						lTransItem.UserName = pSubRowData.DisplayData.PostedExpenses.Item[lLoop].UserName;
						lTransItem.OriginalUser = pSubRowData.DisplayData.PostedExpenses.Item[lLoop].OriginalUser;
						lTransItem.ForeColor = pSubRowData.DisplayData.PostedExpenses.Item[lLoop].IsReversal ? "Red" : "Orange";
						lTransItems.Add(lTransItem);
					}
				}

				// Posted payment rows are tagged Payment and shown blue unless reversed; the
				// description must be exactly "Posted Payments".
				if (pSubRowData.DisplayData.PostedPayments.Item != null && pSubRowData.DisplayData.PostedPayments.Item.Count > 0 && pSubRowData.Tag.Description == "Posted Payments")
				{
					for (int lLoop = 0; lLoop < pSubRowData.DisplayData.PostedPayments.Item.Count; lLoop++)
					{
						lTransItem = new Infrastructure.Common.Structs.TransCashupItem();
						lTransItem.CaptDate = "  " + (pSubRowData.DisplayData.PostedPayments.Item[lLoop].CaptDate != "" ? pSubRowData.DisplayData.PostedPayments.Item[lLoop].CaptDate : string.Empty);
						Infrastructure.Common.Structs.TransTagStruct ltag = new Infrastructure.Common.Structs.TransTagStruct();
						ltag.Description = pSubRowData.Tag.Description + " - " + pSubRowData.DisplayData.PostedPayments.Item[lLoop].TransactionID;
						// Same Payment-or-Reversal choice as the payment groups further down.
						ltag.pType = pSubRowData.DisplayData.PostedPayments.Item[lLoop].IsReversal ? Infrastructure.Common.Enums.CashupTranType.Reversal : Infrastructure.Common.Enums.CashupTranType.Payment;
						ltag.AccountID = pSubRowData.DisplayData.PostedPayments.Item[lLoop].AccountID;
						lTransItem.Tag = ltag;
						lTransItem.EffDate = pSubRowData.DisplayData.PostedPayments.Item[lLoop].EffDate != "" ? pSubRowData.DisplayData.PostedPayments.Item[lLoop].EffDate : string.Empty;
						lTransItem.BankDate = pSubRowData.DisplayData.PostedPayments.Item[lLoop].BankDate != "" ? pSubRowData.DisplayData.PostedPayments.Item[lLoop].BankDate : string.Empty;
						lTransItem.ReservationID = pSubRowData.DisplayData.PostedPayments.Item[lLoop].ReservationID != "" ? pSubRowData.DisplayData.PostedPayments.Item[lLoop].ReservationID : string.Empty;
						lTransItem.Table = pSubRowData.DisplayData.PostedPayments.Item[lLoop].Table != "" ? pSubRowData.DisplayData.PostedPayments.Item[lLoop].Table : string.Empty;
						lTransItem.Invoice = pSubRowData.DisplayData.PostedPayments.Item[lLoop].Invoice != "" ? pSubRowData.DisplayData.PostedPayments.Item[lLoop].Invoice : string.Empty;
						lTransItem.ProductName = pSubRowData.DisplayData.PostedPayments.Item[lLoop].ProductName;
						lTransItem.DescriptionComments = pSubRowData.DisplayData.PostedPayments.Item[lLoop].DescriptionComments;
						// Posted payment amounts are copied as stored.
						lTransItem.Amount = pSubRowData.DisplayData.PostedPayments.Item[lLoop].Amount;
						lTransItem.ForexCurrSymbol = pSubRowData.DisplayData.PostedPayments.Item[lLoop].ForexCurrSymbol;
						lTransItem.ForexAmount = pSubRowData.DisplayData.PostedPayments.Item[lLoop].ForexAmount;
						lTransItem.Guest = pSubRowData.DisplayData.PostedPayments.Item[lLoop].Guest;
						lTransItem.UserName = pSubRowData.DisplayData.PostedPayments.Item[lLoop].UserName;
						lTransItem.OriginalUser = pSubRowData.DisplayData.PostedPayments.Item[lLoop].OriginalUser;
						lTransItem.ForeColor = pSubRowData.DisplayData.PostedPayments.Item[lLoop].IsReversal ? "Red" : "Blue";
						lTransItems.Add(lTransItem);
					}
				}
				// Posted gratuities, like unposted ones, are tagged Expense and shown orange
				// unless reversed.
				if (pSubRowData.DisplayData.PostedGratuities.Item != null && pSubRowData.DisplayData.PostedGratuities.Item.Count > 0 && pSubRowData.Tag.Description == "Posted Gratuities")
				{
					for (int lLoop = 0; lLoop < pSubRowData.DisplayData.PostedGratuities.Item.Count; lLoop++)
					{
						lTransItem = new Infrastructure.Common.Structs.TransCashupItem();
						lTransItem.CaptDate = "  " + (pSubRowData.DisplayData.PostedGratuities.Item[lLoop].CaptDate != "" ? pSubRowData.DisplayData.PostedGratuities.Item[lLoop].CaptDate : string.Empty);
						Infrastructure.Common.Structs.TransTagStruct ltag = new Infrastructure.Common.Structs.TransTagStruct();
						ltag.Description = pSubRowData.Tag.Description + " - " + pSubRowData.DisplayData.PostedGratuities.Item[lLoop].TransactionID;
						// Expense for normal items, Reversal for reversed ones.
						ltag.pType = pSubRowData.DisplayData.PostedGratuities.Item[lLoop].IsReversal ? Infrastructure.Common.Enums.CashupTranType.Reversal : Infrastructure.Common.Enums.CashupTranType.Expense;
						ltag.AccountID = pSubRowData.DisplayData.PostedGratuities.Item[lLoop].AccountID;
						lTransItem.Tag = ltag;
						lTransItem.EffDate = pSubRowData.DisplayData.PostedGratuities.Item[lLoop].EffDate != "" ? pSubRowData.DisplayData.PostedGratuities.Item[lLoop].EffDate : string.Empty;
						lTransItem.BankDate = pSubRowData.DisplayData.PostedGratuities.Item[lLoop].BankDate != "" ? pSubRowData.DisplayData.PostedGratuities.Item[lLoop].BankDate : string.Empty;
						lTransItem.ReservationID = pSubRowData.DisplayData.PostedGratuities.Item[lLoop].ReservationID != "" ? pSubRowData.DisplayData.PostedGratuities.Item[lLoop].ReservationID : string.Empty;
						lTransItem.Table = pSubRowData.DisplayData.PostedGratuities.Item[lLoop].Table != "" ? pSubRowData.DisplayData.PostedGratuities.Item[lLoop].Table : string.Empty;
						lTransItem.Invoice = pSubRowData.DisplayData.PostedGratuities.Item[lLoop].Invoice != "" ? pSubRowData.DisplayData.PostedGratuities.Item[lLoop].Invoice : string.Empty;
						lTransItem.ProductName = pSubRowData.DisplayData.PostedGratuities.Item[lLoop].ProductName;
						lTransItem.DescriptionComments = pSubRowData.DisplayData.PostedGratuities.Item[lLoop].DescriptionComments;
						lTransItem.Amount = pSubRowData.DisplayData.PostedGratuities.Item[lLoop].Amount;
						lTransItem.ForexCurrSymbol = pSubRowData.DisplayData.PostedGratuities.Item[lLoop].ForexCurrSymbol;
						lTransItem.ForexAmount = pSubRowData.DisplayData.PostedGratuities.Item[lLoop].ForexAmount;
						lTransItem.Guest = pSubRowData.DisplayData.PostedGratuities.Item[lLoop].Guest;
						lTransItem.UserName = pSubRowData.DisplayData.PostedGratuities.Item[lLoop].UserName;
						lTransItem.OriginalUser = pSubRowData.DisplayData.PostedGratuities.Item[lLoop].OriginalUser;
						lTransItem.ForeColor = pSubRowData.DisplayData.PostedGratuities.Item[lLoop].IsReversal ? "Red" : "Orange";
						lTransItems.Add(lTransItem);
					}
				}
				//Payment and Refund
				if (pSubRowData.Tag.Description == "Payment")
				{
					// Payments hold one group per entry. Every group whose PaymentTypeID equals
					// the tag's contributes all its items, in list order, so two groups with the
					// same ID both add rows.
					foreach (Infrastructure.Common.Structs.CashupPaymentsAndRefundsStruct lPayment in pSubRowData.DisplayData.Payments)
					{
						// Groups are chosen only by the tag's payment type. The description
						// "Payment" by itself selects no rows.
						if (lPayment.PaymentTypeID == pSubRowData.Tag.PaymentTypeID)
						{
							// A group with a null item list is skipped rather than read, and an
							// empty one adds nothing.
							if (lPayment.Data.Item != null)
							{
								// Items in a group are added in stored order, after the items of
								// any earlier matching group.
								if (lPayment.Data.Item.Count > 0)
								{
									for (int lLoop = 0; lLoop < lPayment.Data.Item.Count; lLoop++)
									{
										lTransItem = new Infrastructure.Common.Structs.TransCashupItem();
										lTransItem.CaptDate = "  " + (lPayment.Data.Item[lLoop].CaptDate != "" ? lPayment.Data.Item[lLoop].CaptDate : string.Empty);
										Infrastructure.Common.Structs.TransTagStruct ltag = new Infrastructure.Common.Structs.TransTagStruct();
										// The tag text starts with "Payment", not the payment
										// type, for example "Payment - 88".
										ltag.Description = pSubRowData.Tag.Description + " - " + lPayment.Data.Item[lLoop].TransactionID;
										// Payment for normal items and Reversal for reversed ones,
										// the same choice as posted payments.
										ltag.pType = lPayment.Data.Item[lLoop].IsReversal ? Infrastructure.Common.Enums.CashupTranType.Reversal : Infrastructure.Common.Enums.CashupTranType.Payment;
										ltag.AccountID = lPayment.Data.Item[lLoop].AccountID;
										lTransItem.Tag = ltag;
										lTransItem.EffDate = lPayment.Data.Item[lLoop].EffDate != "" ? lPayment.Data.Item[lLoop].EffDate : string.Empty;
										lTransItem.BankDate = lPayment.Data.Item[lLoop].BankDate != "" ? lPayment.Data.Item[lLoop].BankDate : string.Empty;
										lTransItem.ReservationID = lPayment.Data.Item[lLoop].ReservationID != "" ? lPayment.Data.Item[lLoop].ReservationID : string.Empty;
										lTransItem.Table = lPayment.Data.Item[lLoop].Table != "" ? lPayment.Data.Item[lLoop].Table : string.Empty;
										lTransItem.Invoice = lPayment.Data.Item[lLoop].Invoice != "" ? lPayment.Data.Item[lLoop].Invoice : string.Empty;
										lTransItem.ProductName = lPayment.Data.Item[lLoop].ProductName;
										lTransItem.DescriptionComments = lPayment.Data.Item[lLoop].DescriptionComments;
										lTransItem.Amount = lPayment.Data.Item[lLoop].Amount;
										lTransItem.ForexCurrSymbol = lPayment.Data.Item[lLoop].ForexCurrSymbol;
										lTransItem.ForexAmount = lPayment.Data.Item[lLoop].ForexAmount;
										lTransItem.Guest = lPayment.Data.Item[lLoop].Guest;
										lTransItem.UserName = lPayment.Data.Item[lLoop].UserName;
										lTransItem.OriginalUser = lPayment.Data.Item[lLoop].OriginalUser;
										// Blue for payments, red for reversals.
										lTransItem.ForeColor = lPayment.Data.Item[lLoop].IsReversal ? "Red" : "Blue";
										lTransItems.Add(lTransItem);
									}
								}
							}
						}
					}
				}
				// Refund rows mirror the payment block, reading the Refunds groups and filtering
				// by the same PaymentTypeID comparison.
				if (pSubRowData.Tag.Description == "Refund")
				{
					// Each refund group is tested against the tag's payment type, as payment
					// groups are.
					foreach (Infrastructure.Common.Structs.CashupPaymentsAndRefundsStruct lRefund in pSubRowData.DisplayData.Refunds)
					{
						if (lRefund.PaymentTypeID == pSubRowData.Tag.PaymentTypeID)
						{
							// Null or empty refund item lists add nothing, as with payments.
							if (lRefund.Data.Item != null)
							{
								if (lRefund.Data.Item.Count > 0)
								{
									for (int lLoop = 0; lLoop < lRefund.Data.Item.Count; lLoop++)
									{
										lTransItem = new Infrastructure.Common.Structs.TransCashupItem();
										lTransItem.CaptDate = "  " + (lRefund.Data.Item[lLoop].CaptDate != "" ? lRefund.Data.Item[lLoop].CaptDate : string.Empty);
										Infrastructure.Common.Structs.TransTagStruct ltag = new Infrastructure.Common.Structs.TransTagStruct();
										// The tag text begins with "Refund", for example "Refund -
										// 91"; this prefix is what separates refund rows from
										// payment rows.
										ltag.Description = pSubRowData.Tag.Description + " - " + lRefund.Data.Item[lLoop].TransactionID;
										// Non-reversal refunds are tagged Payment, the same type
										// as payments, so pType does not tell the two apart.
										ltag.pType = lRefund.Data.Item[lLoop].IsReversal ? Infrastructure.Common.Enums.CashupTranType.Reversal : Infrastructure.Common.Enums.CashupTranType.Payment;
										ltag.AccountID = lRefund.Data.Item[lLoop].AccountID;
										lTransItem.Tag = ltag;
										lTransItem.EffDate = lRefund.Data.Item[lLoop].EffDate != "" ? lRefund.Data.Item[lLoop].EffDate : string.Empty;
										lTransItem.BankDate = lRefund.Data.Item[lLoop].BankDate != "" ? lRefund.Data.Item[lLoop].BankDate : string.Empty;
										lTransItem.ReservationID = lRefund.Data.Item[lLoop].ReservationID != "" ? lRefund.Data.Item[lLoop].ReservationID : string.Empty;
										lTransItem.Table = lRefund.Data.Item[lLoop].Table != "" ? lRefund.Data.Item[lLoop].Table : string.Empty;
										lTransItem.Invoice = lRefund.Data.Item[lLoop].Invoice != "" ? lRefund.Data.Item[lLoop].Invoice : string.Empty;
										lTransItem.ProductName = lRefund.Data.Item[lLoop].ProductName;
										lTransItem.DescriptionComments = lRefund.Data.Item[lLoop].DescriptionComments;
										// Refund amounts are copied unchanged, whatever sign the
										// source holds.
										lTransItem.Amount = lRefund.Data.Item[lLoop].Amount;
										lTransItem.ForexCurrSymbol = lRefund.Data.Item[lLoop].ForexCurrSymbol;
										lTransItem.ForexAmount = lRefund.Data.Item[lLoop].ForexAmount;
										lTransItem.Guest = lRefund.Data.Item[lLoop].Guest;
										lTransItem.UserName = lRefund.Data.Item[lLoop].UserName;
										lTransItem.OriginalUser = lRefund.Data.Item[lLoop].OriginalUser;
										// Blue like payments, red when reversed.
										lTransItem.ForeColor = lRefund.Data.Item[lLoop].IsReversal ? "Red" : "Blue";
										lTransItems.Add(lTransItem);
									}
								}
							}
						}
					}
				}

				// Altered transaction rows need the full description "Altered Transactions by
				// User", matched exactly.
				if (pSubRowData.DisplayData.AlteredTransactions.Item != null && pSubRowData.DisplayData.AlteredTransactions.Item.Count > 0 && pSubRowData.Tag.Description == "Altered Transactions by User")
				{
					for (int lLoop = 0; lLoop < pSubRowData.DisplayData.AlteredTransactions.Item.Count; lLoop++)
					{
						lTransItem = new Infrastructure.Common.Structs.TransCashupItem();
						lTransItem.CaptDate = "  " + (pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].CaptDate != "" ? pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].CaptDate : string.Empty);
						Infrastructure.Common.Structs.TransTagStruct ltag = new Infrastructure.Common.Structs.TransTagStruct();
						ltag.Description = pSubRowData.Tag.Description + " - " + pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].TransactionID;
						ltag.AccountID = pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].AccountID;
						// Every altered row is tagged Reversal, whatever its IsReversal flag says.
						ltag.pType = Infrastructure.Common.Enums.CashupTranType.Reversal;
						lTransItem.Tag = ltag;
						lTransItem.EffDate = pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].EffDate != "" ? pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].EffDate : string.Empty;
						lTransItem.BankDate = pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].BankDate != "" ? pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].BankDate : string.Empty;
						lTransItem.ReservationID = pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].ReservationID != "" ? pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].ReservationID : string.Empty;
						lTransItem.Table = pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].Table != "" ? pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].Table : string.Empty;
						lTransItem.Invoice = pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].Invoice != "" ? pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].Invoice : string.Empty;
						lTransItem.ProductName = pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].ProductName;
						lTransItem.DescriptionComments = pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].DescriptionComments;
						// Altered amounts are copied as stored, without the sign flip used for
						// posted sales.
						lTransItem.Amount = pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].Amount;
						lTransItem.ForexCurrSymbol = pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].ForexCurrSymbol;
						lTransItem.ForexAmount = pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].ForexAmount;
						lTransItem.Guest = pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].Guest;
						lTransItem.UserName = pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].UserName;
						lTransItem.OriginalUser = pSubRowData.DisplayData.AlteredTransactions.Item[lLoop].OriginalUser;
						// All altered rows are red, matching the colour every other block uses for
						// reversals.
						lTransItem.ForeColor = "Red";
						lTransItems.Add(lTransItem);
					}
				}
			}
			// Returns the collected rows. Because every block appends to the same list, a
			// description that satisfies more than one condition, such as a charged category name
			// equal to "Sales", gets rows from each matching block in block order.
			return lTransItems;
		}
	}
}
