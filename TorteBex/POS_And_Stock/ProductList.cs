/*
 * Builds a product list spreadsheet with 16 columns, one row per menu-type product, and returns it
 * as a report model. ProductListReport writes the header row and loads the products. It then calls
 * getSellingProductList twice: once filtered, to narrow the products when selling categories are
 * chosen, and once unfiltered, to list every selling category and sub-category of each product.
 * The rows written are ordered by name or by main category name. The row and col fields are the
 * write cursor shared across the method and are reset per call.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
namespace TorteBex.POS_And_Stock
{
    public class ProductList
    {
        private ClosedXML mExcelView;
        private int row = 0;
        private int col = 0;
        private DateTime mStartDate;

        /// <summary>
        /// pMainCategory decides how pCategoryID and pSubCategoryID are used. When true, they go to
        /// the product loader. When false, they are selling category ids, applied through the
        /// selling-category links. pNotActive is handed to the loader unchanged.
        /// </summary>
        public async Task<ReportModel> ProductListReport(bool pNotActive,bool pByProduct, int pCategoryID, int pSubCategoryID, bool pMainCategory)
        {
            var description = new List<string>();
            var pSubHeaders = new List<string>();
            mStartDate = Methods.GetCurrentDate();
            var header = "Product List";
            description.Add("This report generates a list of all products on the system");

            mExcelView = new ClosedXML("Product List");
            row = 1;
            col = 1;
            // Row 1 is the header row; the sixteen headers below fill columns 1 to 16 in the same
            // order the data cells are written later.
            mExcelView.addRowToColumnHeadersRange(row);
            mExcelView.setRowFontBold(row);
            mExcelView.setColWidth(col, 20);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Name");
            col = col + 1;
            mExcelView.setColWidth(col, 20);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Description");
            col = col + 1;
            mExcelView.setColWidth(col, 14);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Main Category");
            col = col + 1;
            mExcelView.setColWidth(col, 14);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Main Sub Category");
            col = col + 1;
            mExcelView.setColWidth(col, 30);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Selling Category(s)");
            col = col + 1;
            mExcelView.setColWidth(col, 30);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Selling Sub Category(s)");
            col = col + 1;
            mExcelView.setColWidth(col, 14);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Measurement Type");
            col = col + 1;
            mExcelView.setColWidth(col, 14);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Measurement Size");
            col = col + 1;
            mExcelView.setColWidth(col, 8);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Sell");
            col = col + 1;
            mExcelView.setColWidth(col, 8);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Purchase");
            col = col + 1;
            mExcelView.setColWidth(col, 8);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Issue");
            col = col + 1;
            mExcelView.setColWidth(col, 8);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Stock");
            col = col + 1;
            mExcelView.setColWidth(col, 8);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Bulk");
            col = col + 1;
            mExcelView.setColWidth(col, 8);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Recipe");
            col = col + 1;
            mExcelView.setColWidth(col, 10);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Smaller Unit");
            col = col + 1;
            mExcelView.setColWidth(col, 8);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Active");
            col = col + 1;
            row = row + 1;


            // In selling-category mode the loader gets -1 for both ids instead of the chosen ones;
            // the selection is then applied by the filter below.
            var products = await SdhProduct.LoadProductsListStruct(pMainCategory ? pCategoryID : -1, pMainCategory ? pSubCategoryID : -1, false, "",true,pNotActive);
            List<SellingProductList> sellingProducts = new List<SellingProductList>();

            // pAll false applies the selling-category WHERE clause, but only when pMainCategory is
            // false; otherwise every link is returned.
            var i = await getSellingProductList(pCategoryID, pSubCategoryID, pMainCategory, false);

            sellingProducts = i;

            if(!pMainCategory)
            {
                // Keeps only products that have at least one link in the filtered selling list;
                // with no selling ids chosen, this drops products that have no selling category at
                // all.
                products = products.Where(p => sellingProducts.Any(sp => sp.ProductID == p.ProductID)).ToList();
            }

            // Reloads all links without a filter, so the category columns show every selling
            // category of a product and not only the selected ones.
            i = await getSellingProductList(pCategoryID, pSubCategoryID, pMainCategory, true);

            sellingProducts = i;

            // Sorts by product name when pByProduct is set, otherwise by main category name.
            foreach (var product in products.OrderBy(o=> pByProduct ? o.Name : o.CategoryName ))
            {
                var category = "";
                var subCategory = "";

                // Only products whose product type is Menu get a row; all others are skipped and
                // leave no gap.
                if (SdhProduct.GetProductTypesType(SdhProduct.GetProductTypeID(product.ProductID)) == ProductTypeTypes.Menu)
                {
                    // A product can have several links, so the names are gathered into
                    // comma-separated lists.
                    foreach (var p in sellingProducts)
		            {
                        if(p.ProductID == product.ProductID)
                        {
                            // Empty names and names already present are skipped. Contains tests
                            // for a substring, so a name that is part of one already added is also
                            // not appended. For example, links Drinks, Drinks and Hot give
                            // "Drinks, Hot, ".
                            if (category.Contains(p.Category) == false && p.Category.Length > 0)
                                category = category + p.Category + ", ";

                            if (subCategory.Contains(p.SubCategory) == false && p.SubCategory.Length > 0)
                                subCategory = subCategory + p.SubCategory + ", ";
                            
                        }
		            }
                    // Trims the trailing ", " left by the loop; an empty list stays empty.
                    if (category.Length > 2)
                        category = category.Substring(0, category.Length - 2);
                    if (subCategory.Length > 2)
                        subCategory = subCategory.Substring(0, subCategory.Length - 2);

                    mExcelView.setCellValue(row, 1, product.Name);
                    mExcelView.setCellValue(row, 2, product.Description);
                    mExcelView.setCellValue(row, 3, product.CategoryName);
                    mExcelView.setCellValue(row, 4, product.SubCategoryName);
                    mExcelView.setCellValue(row, 5, category);
                    mExcelView.setCellValue(row, 6, subCategory);

                    SdhProductModel masterProduct;
                    int ProductTypeMeasurement = product.ProductID;
                    int MasterId = product.MasterProductID;
                    // The master product is looked up for every row, but its data is only read
                    // when MasterId is above 0.
                    masterProduct = SdhProduct.GetProduct(MasterId);

                    // Measurement type and size are taken from the product's own id, not from the
                    // master product.
                    mExcelView.setCellValue(row, 7, SdhProduct.GetProductMeasurementType(ProductTypeMeasurement).ToString());
                    mExcelView.setCellValue(row, 8, SdhProduct.GetProductMeasurementString(ProductTypeMeasurement));

                    mExcelView.setCellValue(row, 9, (product.Sell ? "" : "X"));
                    mExcelView.setCellValue(row, 10, (product.Purchase ? "X" : ""));
                    mExcelView.setCellValue(row, 11, (product.Issue ? "" : "X"));

                    // If its linked product is stock item it should be displayed as stock item rather than empty.
                    if (MasterId > 0)
                    {
                        // stock is X if the master product is stock item.
                        if (masterProduct.IsStockItem)
                        {
                            mExcelView.setCellValue(row, 12, "X");
                        }
                    }
                    else
                    {
                        // Without a master product, the product's own Stock flag decides the Stock
                        // column; with a master that is not a stock item, the cell is left empty.
                        mExcelView.setCellValue(row, 12, (product.Stock ? "X" : ""));
                    }
                    mExcelView.setCellValue(row, 13, (product.Bulk ? "X" : ""));
                    mExcelView.setCellValue(row, 14, (product.Recipe ? "X" : ""));
                    mExcelView.setCellValue(row, 15, (product.IsSmallProduct ? "X" : ""));
                    mExcelView.setCellValue(row, 16, (product.IsActive ? "X" : ""));
                    row = row + 1;
                }
            }
            // Uses the overload that takes sub-headers before descriptions. The current date is
            // passed as both start and end, and true sets the flag that leaves out the
            // generated-for text.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, pSubHeaders, description, Methods.GetCurrentDate(), Methods.GetCurrentDate(), true);
        }

        /// <summary>
        /// Returns one entry per row of SxSalesCategoryProducts, so a product linked to several
        /// selling categories appears several times. Each entry carries the names of its sales
        /// product type and sales sub-category, read through correlated sub-queries.
        /// </summary>
        private async Task<List<SellingProductList>> getSellingProductList(int pCategoryID, int pSubCategoryID, bool pMainCategory,bool pAll)
        {
            List<SellingProductList> sellingProducts = new List<SellingProductList>();

            try
            {
                string qry;

                string qryMenu = "";

                // A filter is built only when pMainCategory and pAll are both false.
                if (pMainCategory == false)
                {
                    if (pAll == false)
                    {
                        // With both ids set, both must match; with one set, only that one is
                        // matched; with neither set, qryMenu stays empty and every link is read.
                        if (pCategoryID > 0 && pSubCategoryID > 0)
                        {
                            qryMenu = "WHERE SalesProductTypeID = " + pCategoryID.ToString() + " AND SalesSubCategoryID = " + pSubCategoryID.ToString();
                        }
                        else if (pCategoryID > 0)
                        {
                            qryMenu = "WHERE SalesProductTypeID = " + pCategoryID.ToString();
                        }
                        else if (pSubCategoryID > 0)
                        {
                            qryMenu = "WHERE SalesSubCategoryID = " + pSubCategoryID.ToString();
                        }
                    }
                }

                qry = "SELECT Sx.ProductID," +
                "(SELECT TOP 1 Name FROM SdlSalesProductTypes SPT WITH (NOLOCK) WHERE SPT.SalesProductTypeID = Sx.SalesProductTypeID) AS ProductTypeName," +
                "(SELECT TOP 1 Name FROM SdlSalesSubCategories SPT WITH (NOLOCK) WHERE SPT.SalesSubCategoryID = Sx.SalesSubCategoryID) AS SubCategoryName " +
                "FROM SxSalesCategoryProducts Sx WITH (NOLOCK) ";
                // The optional WHERE clause is appended after the FROM, which ends in a space.
                qry = qry + qryMenu;

                // The using blocks dispose the reader and then the handler, even when reading
                // throws.
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(qry, null);
                    using (var SQLdta =await  DB.ExecuteReader(true))
                    {
                        // With no rows, the loop is skipped and an empty list is returned.
                        if (SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                var product = new SellingProductList();
                                // Reader columns 0, 1 and 2 match the select order ProductID,
                                // ProductTypeName and SubCategoryName.
                                product.ProductID =await DB.SQLGetId(SQLdta, 0);
                                product.Category =await DB.SQLGetString(SQLdta, 1);
                                product.SubCategory =await DB.SQLGetString(SQLdta, 2);
                                sellingProducts.Add(product);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while loading is rethrown with a generic message, and the original
                // exception is kept as the inner exception.
                throw new Exception("Could not load report data", e);
            }
            return sellingProducts;
        }

        /// <summary>
        /// One link between a product and a selling category, holding the two category names.
        /// </summary>
        private struct SellingProductList
        {
            public int ProductID;
            public string Category;
            public string SubCategory;
        }
    }
}
