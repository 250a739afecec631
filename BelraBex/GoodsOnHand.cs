using System.Threading.Tasks;
using System;
using System.Data;
using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// Stock on hand and its cost.
    /// </summary>
    public class GoodsOnHand
    {
        /// <summary>
        /// The unit cost and unit price of the product in the storage area: the average cost of
        /// its stock on hand there (its cost price when none is), and its selling price.
        /// </summary>
        public static void GetCostPricesForProductInStorageArea(SdhProductModel pProduct, int pStorageAreaID, ref decimal pUnitCost, ref decimal pUnitPrice)
        {
            ProductCostPrices lPrices = CostOfUnits(pProduct.ProductID, pStorageAreaID, 0m).GetAwaiter().GetResult();
            pUnitCost = lPrices.TotalCostPrice == 0m ? pProduct.CostPrice : lPrices.AverageCostPrice;
            pUnitPrice = pProduct.Price;
        }

        /// <summary>
        /// The cost prices of the products' stock in the storage area, by product.
        /// </summary>
        public static Dictionary<int, ProductCostPrices> GetCostPricesForProducts(List<int> pProductIDs, int pStorageAreaID)
        {
            return GetCostPricesForProducts(pProductIDs, null, pStorageAreaID);
        }

        /// <summary>
        /// The cost prices of the given units of the products' stock in the storage area, by
        /// product: the units are taken from the oldest stock first; all that is on hand when
        /// pUnits is null.
        /// </summary>
        public static Dictionary<int, ProductCostPrices> GetCostPricesForProducts(List<int> pProductIDs, List<decimal> pUnits, int pStorageAreaID)
        {
            Dictionary<int, ProductCostPrices> lPrices = new Dictionary<int, ProductCostPrices>();
            for (int i = 0; i < pProductIDs.Count; i++)
            {
                lPrices[pProductIDs[i]] = CostOfUnits(pProductIDs[i], pStorageAreaID, pUnits != null && i < pUnits.Count ? pUnits[i] : 0m).GetAwaiter().GetResult();
            }
            return lPrices;
        }

        /// <summary>
        /// The stock transfers that match the search.
        /// </summary>
        public static async Task<List<StockTransferHistoryInfo>> LoadStockTransferHistory(StockTransferHistorySearchParams pSearchParams)
        {
            return SdhQuery.Items(await SdhQuery.Rows("SELECT T.TransferDate,T.ProductID,P.Name,T.FromStorageAreaID,F.Name,T.ToStorageAreaID,A.Name,T.Units,T.UserID FROM SdlStockTransfer T WITH (NOLOCK) " +
                "LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=T.ProductID LEFT JOIN SdlStorageAreas F WITH (NOLOCK) ON F.AreaID=T.FromStorageAreaID LEFT JOIN SdlStorageAreas A WITH (NOLOCK) ON A.AreaID=T.ToStorageAreaID " +
                "WHERE T.TransferDate >= @From AND T.TransferDate <= @To AND (@ProductID <= 0 OR T.ProductID=@ProductID) AND (@FromID <= 0 OR T.FromStorageAreaID=@FromID) AND (@ToID <= 0 OR T.ToStorageAreaID=@ToID) " +
                "AND (@UserID <= 0 OR T.UserID=@UserID) ORDER BY T.TransferDate,P.Name", "@From", pSearchParams.DateFrom, "@To", pSearchParams.DateTo == DateTime.MinValue ? DateTime.MaxValue : pSearchParams.DateTo,
                "@ProductID", pSearchParams.ProductID, "@FromID", pSearchParams.FromStorageAreaID, "@ToID", pSearchParams.ToStorageAreaID, "@UserID", pSearchParams.UserID), lRow => new StockTransferHistoryInfo
            {
                TransferDate = DBUtils.SQLObjectGetDateTime(lRow[0]),
                ProductID = DBUtils.SQLObjectGetId(lRow[1]),
                ProductName = DBUtils.SQLObjectGetString(lRow[2]),
                FromStorageAreaID = DBUtils.SQLObjectGetId(lRow[3]),
                FromStorageAreaName = DBUtils.SQLObjectGetString(lRow[4]),
                ToStorageAreaID = DBUtils.SQLObjectGetId(lRow[5]),
                ToStorageAreaName = DBUtils.SQLObjectGetString(lRow[6]),
                Units = DBUtils.SQLObjectGetDecimal(lRow[7]),
                UserID = DBUtils.SQLObjectGetId(lRow[8])
            });
        }

        /// <summary>
        /// The goods on hand in the storage area of the products pMasterProductIDs and of their
        /// smaller units.
        /// </summary>
        public static async Task<List<ProductGoodsOnHand>> GetProductOnHandData(int pStorageAreaID, List<int> pMasterProductIDs)
        {
            List<ProductGoodsOnHand> lList = new List<ProductGoodsOnHand>();
            foreach (int lMasterID in pMasterProductIDs ?? new List<int>())
            {
                foreach (SdhProductModel lProduct in await SdhProduct.LoadProducts("WHERE P.ProductID=@ID OR P.MasterProductID=@ID", null, null, "@ID", lMasterID))
                {
                    ProductCostPrices lPrices = await CostOfUnits(lProduct.ProductID, pStorageAreaID, 0m);
                    lList.Add(new ProductGoodsOnHand
                    {
                        ProductID = lProduct.ProductID,
                        MasterProductID = lProduct.MasterProductID,
                        Name = lProduct.Name,
                        StorageAreaID = pStorageAreaID,
                        BalanceAvail = await SdhProduct.GetCurrentBalanceInStorageArea(lProduct.ProductID, pStorageAreaID),
                        AverageCostPrice = lPrices.AverageCostPrice
                    });
                }
            }
            return lList;
        }

        /// <summary>
        /// Moves the units of the transfer from one storage area to the other at the cost they
        /// had there, and keeps the transfer on pDate.
        /// </summary>
        public static async Task<bool> SaveStockTransferInfo(StockTransferInfo pTransferInfo, DateTime pDate)
        {
            if (pTransferInfo == null || pTransferInfo.Units <= 0 || pTransferInfo.FromStorageAreaID == pTransferInfo.ToStorageAreaID)
            {
                return false;
            }
            ProductCostPrices lCost = await CostOfUnits(pTransferInfo.ProductID, pTransferInfo.FromStorageAreaID, pTransferInfo.Units);
            decimal lUnitCost = lCost.TotalCostPrice == 0m ? DBUtils.SQLObjectGetDecimal(SdhProduct.GetProduct(pTransferInfo.ProductID)?.CostPrice) : lCost.AverageCostPrice;
            await SdhProduct.UpdateStockOnHand(pTransferInfo.ProductID, pTransferInfo.FromStorageAreaID, -pTransferInfo.Units, pTransferInfo.Units, false, pTransferInfo.UserID, lUnitCost, "", "", -1);
            await SdhProduct.UpdateStockOnHand(pTransferInfo.ProductID, pTransferInfo.ToStorageAreaID, pTransferInfo.Units, pTransferInfo.Units, true, pTransferInfo.UserID, lUnitCost, "", "", -1);
            return await SdhQuery.Execute("INSERT INTO SdlStockTransfer (ProductID,FromStorageAreaID,ToStorageAreaID,Units,UserID,TransferDate) VALUES (@ProductID,@FromID,@ToID,@Units,@UserID,@Date)",
                "@ProductID", pTransferInfo.ProductID, "@FromID", pTransferInfo.FromStorageAreaID, "@ToID", pTransferInfo.ToStorageAreaID, "@Units", pTransferInfo.Units,
                "@UserID", DBUtils.SQLSetIdParm(pTransferInfo.UserID), "@Date", pDate) > 0;
        }

        /// <summary>
        /// The cost of pUnits of the product's stock (all on hand when not positive) in the storage
        /// area (all areas when not positive), taken from the oldest stock first.
        /// </summary>
        internal static async Task<ProductCostPrices> CostOfUnits(int pProductID, int pStorageAreaID, decimal pUnits)
        {
            DataTable lLayers = await SdhQuery.Rows("SELECT BalanceAvail,UnitCost FROM SdlGoodsOnHand WITH (NOLOCK) WHERE ProductID=@ProductID AND (@AreaID <= 0 OR StorageAreaID=@AreaID) AND BalanceAvail > 0 ORDER BY DateTimeReceived,GoodsOnHandID",
                "@ProductID", pProductID, "@AreaID", pStorageAreaID);
            decimal lUnits = 0m;
            decimal lCost = 0m;
            foreach (DataRow lLayer in lLayers.Rows)
            {
                decimal lTake = DBUtils.SQLObjectGetDecimal(lLayer[0]);
                if (pUnits > 0)
                {
                    lTake = Math.Min(pUnits - lUnits, lTake);
                }
                if (lTake <= 0)
                {
                    break;
                }
                lUnits += lTake;
                lCost += lTake * DBUtils.SQLObjectGetDecimal(lLayer[1]);
            }
            return new ProductCostPrices { TotalCostPrice = lCost, AverageCostPrice = lUnits > 0 ? lCost / lUnits : 0m };
        }
    }
}
