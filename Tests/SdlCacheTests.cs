/*
 * Checks that SdlCache fills its lookup lists and venue from their tables when empty, and keeps
 * them until they are reloaded. Each test seeds its own rows and clears the cache fields it reads,
 * then reads back through the property server's routes or the code that uses the lists.
 */
using RoomsSetup = ChannelManagement.ChannelManagementStructs.RoomsSetup;

namespace Tests
{
    /// <summary>
    /// The lists that SdlCache loads from their tables on first use, read by the jobs that use them.
    /// </summary>
    public class SdlCacheTests : ServerTests<DatabaseTests.PropertyServer>
    {
        public SdlCacheTests(DatabaseTests.PropertyServer pFactory) : base(pFactory)
        {
        }

        [Fact]
        public async Task JobsReadTheCachedListsFromTheirTables()
        {
            // The old rows of these keys are deleted first, because this test leaves its rows
            // behind and the inserts would otherwise clash on a later run.
            await Run("DELETE FROM SdlContactTypes WHERE ContactTypeID IN (9101,9102);DELETE FROM SdlProductTypes WHERE ProductTypeID IN (9111,9112);DELETE FROM SdlProducts WHERE ProductID BETWEEN 9121 AND 9123;" +
                "INSERT INTO SdlContactTypes (ContactTypeID,Name) VALUES (9101,'Supplier 9101'),(9102,'Agent 9102');" +
                "INSERT INTO SdlProductTypes (ProductTypeID,Name,IsActive,ProductTypeType) VALUES (9111,'Suites 9111',1,0),(9112,'Bar 9112',1,1);" +
                "INSERT INTO SdlProducts (ProductID,Name,ProductTypeID,IsActive) VALUES (9121,'Suite 9121',9111,1),(9122,'Suite 9122',9111,0),(9123,'Beer 9123',9112,1)");
            // With both lists null, the route and the room query below must read the rows just
            // inserted rather than lists cached by an earlier test.
            SdlCache.LuContactTypes = null;
            SdlCache.Products = null;

            List<SdlContactTypeModel> types = await Get<List<SdlContactTypeModel>>("LoadAllContactTypes");
            Assert.Equal("Supplier 9101", types.Single(T => T.ContactTypeID == 9101).Name);
            Assert.Equal("Agent 9102", types.Single(T => T.ContactTypeID == 9102).Name);

            // The channel manager's rooms to upload: the active products of accommodation types.
            List<RoomsSetup> rooms = ChannelManagement.Venue.GetUploadRoomRoomTypes().Where(R => R.ProductID >= 9121 && R.ProductID <= 9123).ToList();
            // Of the three products only 9121 remains: 9122 has IsActive 0, and 9123's type 9112
            // has ProductTypeType 1.
            RoomsSetup room = Assert.Single(rooms);
            Assert.Equal((9121, 9111, "Suite 9121", "Suites 9111"), (room.ProductID, room.ProductTypeID, room.ProductName, room.ProductTypeName));
            Assert.Equal("Beer 9123", SdlCache.ProductsDict[9123].Name);
        }

        [Fact]
        public async Task LoadSHD2WebCacheLoadsAVenueSettingChangedInTheDatabase()
        {
            await Run("DELETE FROM SdVenues;INSERT INTO SdVenues (VenueID,Name,CurrencyNumber) VALUES (1690,'Reed Lodge',978)");
            // Clears the cached venue so that the next call loads venue 1690 from its row.
            Forget();
            try
            {
                Assert.Equal("€", await Call("GetCurrencySymbol"));
                await Run("UPDATE SdVenues SET CurrencyNumber = 840 WHERE VenueID = 1690");
                // The update is not seen yet, because the symbol still comes from the venue cached
                // by the first call.
                Assert.Equal("€", await Call("GetCurrencySymbol"));
                // The symbol follows the new currency only after LoadSHD2WebCache answers true.
                Assert.True(await Get<bool>("LoadSHD2WebCache"));
                Assert.Equal("$", await Call("GetCurrencySymbol"));
            }
            finally
            {
                await Run("DELETE FROM SdVenues WHERE VenueID = 1690");
                // Deletes the row and clears the cache again, so that later tests load no venue
                // from this one.
                Forget();
            }
        }
    }
}
