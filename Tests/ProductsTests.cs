/*
 * Tests products, stock, recipes, taxes, levies, month rates and payment types on the
 * PropertyServer's database. Each test inserts rows with IDs in a range of its own (1xx, 2xx and
 * so on), which keeps the tests apart on the database they share. Results are checked through Call
 * on the server's endpoints or by calling the classes directly. Expected figures come from the
 * inserted rows.
 */
using System.Globalization;
using Infrastructure.Common.Structs;
using Newtonsoft.Json.Linq;

namespace Tests
{
    /// <summary>
    /// Products, stock, recipes, rates, taxes and levies on rows made up for each test, through
    /// the property server's own Program and the classes that its endpoints call.
    /// </summary>
    public class ProductsTests : ServerTests<DatabaseTests.PropertyServer>
    {
        public ProductsTests(DatabaseTests.PropertyServer pFactory) : base(pFactory)
        {
        }

        [Fact]
        public async Task ProductListTaxesStockAndRecipeThroughTheEndpoints()
        {
            // Tax 103 is inactive, and all three taxes are linked to category 110. Gin costs 280 a
            // 750 ml bottle, the tonic has no stock rows, 122 is the recipe and 123 is inactive.
            await Run("INSERT INTO SdlTaxes (TaxID,Name,Percentage,IsActive) VALUES (101,'VAT',15,1),(102,'Tourism',1,1),(103,'Old',20,0);" +
                "INSERT INTO SdlProductTypes (ProductTypeID,Name,ProductTypeType) VALUES (110,'Bar',1);" +
                "INSERT INTO SxProductTypeTax (ProductTypeID,TaxID,IsMainCategory) VALUES (110,101,0),(110,102,0),(110,103,0);" +
                "INSERT INTO SdlProducts (ProductID,Name,ProductTypeID,Price,CostPrice,IsActive,StockItem,IsRecipe,MeasurementTypeID,SalesQuantity) VALUES " +
                "(120,'Gin',110,0,280,1,1,0,1,750),(121,'Tonic',110,0,10,1,1,0,0,0),(122,'Gin and tonic',110,80,0,1,0,1,0,0),(123,'Old gin',110,0,0,0,1,0,0,0);" +
                "INSERT INTO SdlGoodsOnHand (ProductID,StorageAreaID,BalanceAvail,UnitCost,DateTimeReceived) VALUES (120,1,2,240,'2026-01-01'),(120,2,1,300,'2026-02-01');" +
                "INSERT INTO SdlRecipeProductsQty (RecipeID,ProductID,Qty,DateFrom) VALUES (122,120,75,'2026-01-01'),(122,121,1,'2026-01-01')");

            // The sum of the category's active taxes, and the highest of them.
            Assert.Equal("16", await Call("GetProductTaxPerc?pProductTypeID=110"));
            // The highest active tax of Gin's category is 15; the inactive 20 is passed over.
            Assert.Equal("15", await Call("GetProductHighestTaxPerc?pProductID=120"));
            // Two units in area 1 plus one in area 2.
            Assert.Equal(3m, decimal.Parse(await Call("GetProductBalanceInAllStorageAreas?pProductID=120"), CultureInfo.InvariantCulture));

            // Searching gin in category 110 returns both active matches; the inactive Old gin and
            // the non-matching Tonic are left out.
            JArray list = JArray.Parse(await Call("LoadProductsListStruct?pCategoryID=110&pSubCategoryID=-1&pShowSmallerUnits=false&pSearchStr=gin&pIsMainCategory=false"));
            Assert.Equal(new[] { "Gin", "Gin and tonic" }, list.ToObject<List<ProductsList>>().ConvertAll(P => P.Name));
            // Recipe lines apply from their DateFrom on, so a date before it returns no products.
            Assert.Equal("[120,121]", await Call("GetRecipeProducts?pRecipeID=122&pForDate=2026-06-01"));
            Assert.Equal("[]", await Call("GetRecipeProducts?pRecipeID=122&pForDate=2025-06-01"));

            // 75 ml of a 750 ml bottle is a tenth of one; the oldest bottles cost 240. The tonic,
            // of which none is in stock, costs its cost price.
            RecipeStruct recipe = (await Recipes.LoadAll(true, new DateTime(2026, 6, 1))).Find(R => R.RecipeID == 122);
            // 75 divided by 750 is 0.1 of a bottle.
            Assert.Equal(0.1m, recipe.Products[0].Units);
            // 0.1 of the oldest stock's 240 is 24, plus one tonic at its cost price of 10.
            Assert.Equal(24m + 10m, recipe.CostPrice);
        }

        [Fact]
        public async Task StockTransferMovesTheOldestUnitsAtTheirCost()
        {
            // Four units at 60 received first, then six at 70.
            await Run("INSERT INTO SdlProducts (ProductID,Name,CostPrice,IsActive,StockItem) VALUES (130,'Wine',50,1,1);" +
                "INSERT INTO SdlGoodsOnHand (ProductID,StorageAreaID,BalanceAvail,UnitCost,DateTimeReceived) VALUES (130,1,4,60,'2026-01-01'),(130,1,6,70,'2026-02-01')");

            // Moves 5 units from area 1 to area 2 on the given date and returns true when it is
            // saved.
            Assert.True(await GoodsOnHand.SaveStockTransferInfo(new StockTransferInfo { ProductID = 130, FromStorageAreaID = 1, ToStorageAreaID = 2, Units = 5, UserID = 1 }, new DateTime(2026, 3, 1)));

            Assert.Equal(5m, await SdhProduct.GetCurrentBalanceInStorageArea(130, 1));
            Assert.Equal(5m, await SdhProduct.GetCurrentBalanceInStorageArea(130, 2));
            // Four units at 60 and one at 70 went; five at 70 are left.
            Dictionary<int, ProductCostPrices> costs = GoodsOnHand.GetCostPricesForProducts(new List<int> { 130 }, 2);
            // 4 × 60 + 1 × 70 = 310, which is 5 × 62: the moved units keep their own costs.
            Assert.Equal(5m * 62m, costs[130].TotalCostPrice);
            // Area 1 keeps the 5 later units at 70, which is 350.
            Assert.Equal(350m, GoodsOnHand.GetCostPricesForProducts(new List<int> { 130 }, 1)[130].TotalCostPrice);

            // Selling more than is on hand leaves the area short.
            await SdhProduct.UpdateStockOnHand(130, 2, -7m, 7m, false, 1, 0m, "", "", -1);
            // Selling 7 of the 5 on hand leaves -2, so the balance may go below zero rather than
            // the sale being refused.
            Assert.Equal(-2m, await SdhProduct.GetCurrentBalanceInStorageArea(130, 2));

            List<StockTransferHistoryInfo> history = await GoodsOnHand.LoadStockTransferHistory(new StockTransferHistorySearchParams { DateFrom = new DateTime(2026, 1, 1), DateTo = new DateTime(2026, 12, 31), ProductID = 130 });
            // The one transfer of the year for product 130, of 5 units.
            Assert.Single(history);
            Assert.Equal(5m, history[0].Units);

            // A stock close keeps each area's balance and cost as it stands.
            Assert.True(await StockClose.GetLastStockCloseDate() < new DateTime(2000, 1, 1));
            // 7 is the day end ID that the closing rows carry, which the query below reads.
            await StockClose.CloseStock(1, 7);
            Assert.True(await StockClose.GetLastStockCloseDate() > new DateTime(2000, 1, 1));
            // Area 1 closes with its 5 units at 70, 350.
            Assert.Equal(350m, Convert.ToDecimal(await Scalar("SELECT SUM(CostValue) FROM SdClosingStock WHERE ProductID=130 AND DayEndID=7 AND StorageAreaID=1")));
        }

        [Fact]
        public async Task TaxIsTakenOutOfAnInclusiveAmountAndTheLongStayRuleAppliesToLongAccommodationStays()
        {
            // VAT 201 has a long-stay rule of 9 % and ESD code A, and 202 is inactive. Rooms have
            // product type type 0 and the bar 1; the asserts show that only the rooms count as
            // accommodation.
            await Run("INSERT INTO SdlTaxes (TaxID,Name,Percentage,IsActive,RuleActive,RulePercentage,ESDTaxCategoryCode) VALUES (201,'VAT',15,1,1,9,'A'),(202,'Off',15,0,0,0,NULL);" +
                "INSERT INTO SdlProductTypes (ProductTypeID,Name,ProductTypeType) VALUES (210,'Rooms',0),(211,'Bar',1);" +
                "INSERT INTO SdlProducts (ProductID,Name,ProductTypeID) VALUES (220,'Room',210),(221,'Beer',211)");
            DateTime arrival = new DateTime(2026, 1, 1);
            string label = "T";

            // 115 includes 15 %, so 115 × 15 / 115 = 15 is taken out, and label becomes the tax's
            // ESD code A.
            Assert.Equal(15m, SdhTaxes.CalculateTax(out bool longStay, 115m, 201, 220, arrival, arrival.AddDays(3), ref label, 1, false, -1));
            Assert.False(longStay);
            Assert.Equal("A", label);

            // 29 nights: the rule's 9 % is taken out instead.
            Assert.Equal(9.50m, SdhTaxes.CalculateTax(out longStay, 115m, 201, 220, arrival, arrival.AddDays(29), ref label, 1, false, -1));
            Assert.True(longStay);
            // 28 nights still takes the normal 15, so the rule starts above 28.
            Assert.Equal(15m, SdhTaxes.CalculateTax(out longStay, 115m, 201, 220, arrival, arrival.AddDays(28), ref label, 1, false, -1));
            // Not for what is not accommodation; forced on one day's charge.
            Assert.Equal(15m, SdhTaxes.CalculateTax(out longStay, 115m, 201, 221, arrival, arrival.AddDays(40), ref label, 1, false, -1));
            Assert.False(longStay);
            // The overload without a departure date takes the rule only because its forcing
            // argument is true.
            Assert.Equal(9.50m, SdhTaxes.CalculateTax(out longStay, 115m, 201, 220, arrival, ref label, 1, true, -1));
            Assert.True(longStay);
            // An inactive tax takes nothing.
            Assert.Equal(0m, SdhTaxes.CalculateTax(out longStay, 115m, 202, 220, arrival, ref label, 1, false, -1));
        }

        [Fact]
        public void GrossProfitIsWorkedOnThePriceWithoutTax()
        {
            // 115 including 15 % is 100 without tax; a cost of 60 leaves 40 profit, which is 40 %
            // of 100.
            SdlCache.CalculationType taxable = SdlCache.CalculateAmountsFromPriceIncl(115m, 60m, 15m, true);
            Assert.Equal(100m, taxable.mPriceExcl);
            Assert.Equal(40m, taxable.mGpAmount);
            Assert.Equal(40m, taxable.mGpPercentage);

            // A price of a product that is not taxable has no tax in it.
            SdlCache.CalculationType untaxed = SdlCache.CalculateAmountsFromPriceIncl(115m, 69m, 15m, false);
            // Not taxable, so the price without tax stays 115; 115 − 69 = 46, and 46 / 115 = 40 %.
            Assert.Equal(115m, untaxed.mPriceExcl);
            Assert.Equal(40m, untaxed.mGpPercentage);

            // Starting from 100 without tax, the same cost of 60 gives the same 40 profit.
            SdlCache.CalculationType excl = ProductCalculationType.CalculateAmountsFromPriceExcl(100m, 60m, 15m, true);
            Assert.Equal(100m, excl.mPriceExcl);
            Assert.Equal(40m, excl.mGpAmount);
            // A zero price gives 0 % instead of a division by zero.
            Assert.Equal(0m, SdlCache.CalculateAmountsFromPriceIncl(0m, 5m).mGpPercentage);
        }

        [Fact]
        public async Task LeviesOfARateComeWithTheirTaxes()
        {
            // Levy 310 is 1, for accommodation only, with tax 301 linked to it. Levy 311 is not
            // linked to rate 320, so it is left out.
            await Run("INSERT INTO SdlTaxes (TaxID,Name,Percentage,IsActive) VALUES (301,'VAT',15,1);" +
                "INSERT INTO SdlLevies (LevyID,Name,Amount,AmountType,AccomOnly,IsActive) VALUES (310,'Tourism levy',1,0,1,1),(311,'Other',2,0,0,1);" +
                "INSERT INTO SxLevyTax (LevyID,TaxID) VALUES (310,301);" +
                "INSERT INTO SxRateNameLevy (RateNameID,LevyID,LevyRateType) VALUES (320,310,2)");

            List<RateLevyInfo> levies = await SdhLevies.GetLevies(320);
            Assert.Single(levies);
            // The LevyRateType of 2 comes from the rate's SxRateNameLevy row.
            Assert.Equal(2, levies[0].mLevyRateType);
            Assert.True(levies[0].mLevyInfo.mAccomOnly);
            // The levy's amount comes back as a double.
            Assert.Equal(1d, levies[0].mLevyInfo.mAmount);
            Assert.Equal(301, Assert.Single(levies[0].mTaxes).mTaxID);
            Assert.Equal("Tourism levy", SdhLevies.GetLevyName(310));
        }

        [Fact]
        public async Task MonthRatesHoldAValueADay()
        {
            await Run("INSERT INTO SdlRateNames (RateNameID,Name,IsActive) VALUES (401,'Rack',1);" +
                "INSERT INTO SdlProducts (ProductID,Name) VALUES (410,'Room 10')");
            // Three day values for February of rate 401 and room 410; the call returns true once
            // they are saved.
            Assert.True(await SdhMonthRates.SaveAPIRates(new List<SdhMonthRatesModel.APIRateValues>
            {
                new SdhMonthRatesModel.APIRateValues { RateNameID = 401, ProductID = 410, Month = 2, Year = 2026, Unit = new List<decimal> { 900m, 950m, 1000m } }
            }, 1));

            SdhMonthRatesModel rates = await SdhMonthRates.Load(401, 2, 2026);
            Assert.True(rates.Saved);
            // Index 1 is the second day's 950.
            Assert.Equal(950m, rates.mRateVals[0].mUnit[1]);
            // Fills the month out to its number of days, here February's 28, with 0 for the days
            // not given.
            SdhMonthRates.CheckForEmptyRates(ref rates, 401, 2, 2026);
            Assert.Equal(28, rates.mRateVals[0].mUnit.Count);
            // Index 27 is the 28th day, filled with 0.
            Assert.Equal(0m, rates.mRateVals[0].mUnit[27]);

            // Saving the rates linked product 410 to rate name 401.
            Assert.Equal(new[] { 410 }, SdhRateName.LoadRateName(401).ProductIDs);
            // Months 1 to 12 of the year for rate 401 give the one saved row, named after its
            // product.
            Assert.Equal("Room 10", Assert.Single(await SdhMonthRates.LoadAPIRates(1, 2026, 12, 2026, new List<int> { 401 })).ProductName);
        }

        [Fact]
        public async Task RefundsAndExpensePaymentsFollowTheirTypes()
        {
            // With no expense type that is a payment the list matches no ID, so NOT IN keeps all.
            Assert.Equal("(-1)", SdlExpenseType.GetExpensePayments());
            // Payment 502 shows refunds and 503 is inactive; expense types 511 and 513 show
            // refunds and 512 does not.
            await Run("INSERT INTO SdlPaymentTypes (PaymentTypeID,Name,ShowRefund,IsActive) VALUES (501,'Cash',0,1),(502,'Refund',1,1),(503,'Old',0,0);" +
                "INSERT INTO SdlExpenseTypes (ExpenseTypeID,Name,ShowRefund,IsActive) VALUES (511,'Paid out',1,1),(512,'Breakage',0,1),(513,'Tips',1,1)");

            Assert.False(SdlPaymentType.IsRefund(501));
            Assert.True(SdlPaymentType.IsRefund(502));
            // LoadAll(true) returns only the two active payment types.
            Assert.Equal(2, (await SdlPaymentType.LoadAll(true)).Count);
            // The expense types that show refunds, as an SQL list.
            Assert.Equal("(511,513)", SdlExpenseType.GetExpensePayments());
        }
    }
}
