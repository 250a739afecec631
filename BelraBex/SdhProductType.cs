/*
 * Reads and writes product types in SdlProductTypes, mostly one column at a time through
 * TypeValue, which blocks on a scalar query for the given type. Whole models come from Load, which
 * maps each row and derives IsAccommodation and IsConference from the ProductTypeType column;
 * LoadAll and GetProductType both go through it. Save writes every field with one UPDATE,
 * inserting a bare row with a new sequence ID first when the type is new. The class also loads
 * unit-of-measure lists and gathers a product type with up to four further category types.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The venue's product types (categories).
    /// </summary>
    public class SdhProductType
    {
        /// <summary>
        /// Whether the product type pProductTypeID is not accommodation.
        /// </summary>
        public static bool IsTypeNonAccommodation(int pProductTypeID)
        {
            // Any type that is not of the accommodation kind counts, including an unknown ID or a
            // null ProductTypeType.
            return !IsTypeAccommodation(pProductTypeID);
        }

        /// <summary>
        /// The product type pProductTypeID, null when there is none.
        /// </summary>
        public static SdhProductTypeModel GetProductType(int pProductTypeID)
        {
            // Find with an always-true test returns the first row, or null when the ID matches
            // nothing.
            return Load("WHERE ProductTypeID=@ProductTypeID", "@ProductTypeID", pProductTypeID).GetAwaiter().GetResult().Find(T => true);
        }

        /// <summary>
        /// The name of the product type pProductTypeID.
        /// </summary>
        public static string GetName(int pProductTypeID)
        {
            return DBUtils.SQLObjectGetString(TypeValue("Name", pProductTypeID));
        }

        /// <summary>
        /// The description of the product type pProductTypeID.
        /// </summary>
        public static string GetDescription(int pProductTypeID)
        {
            return DBUtils.SQLObjectGetString(TypeValue("Description", pProductTypeID));
        }

        /// <summary>
        /// The description of the product type pProductTypeID, for report headings: its name
        /// where it has no description.
        /// </summary>
        public static string GetProductTypeDescription(int pProductTypeID)
        {
            string lDescription = GetDescription(pProductTypeID);
            // Falls back to the name when the description is null or empty, which costs a second
            // query.
            return string.IsNullOrEmpty(lDescription) ? GetName(pProductTypeID) : lDescription;
        }

        /// <summary>
        /// The description of the sales product type pSalesProductTypeID.
        /// </summary>
        public static string GetSalesProductTypeDescription(int pSalesProductTypeID)
        {
            // Reads the Name column of SdlSalesProductTypes, so the description returned is the
            // sales type's name.
            return DBUtils.SQLObjectGetString(SdhQuery.Scalar("SELECT Name FROM SdlSalesProductTypes WITH (NOLOCK) WHERE SalesProductTypeID=@ID", "@ID", pSalesProductTypeID).GetAwaiter().GetResult());
        }

        /// <summary>
        /// Every product type of the venue.
        /// </summary>
        public static Task<List<SdhProductTypeModel>> LoadAll()
        {
            // An empty filter returns every type, sorted by name.
            return Load(string.Empty);
        }

        public static bool IsTypeAccommodation(int pProductTypeID)
        {
            object lType = TypeValue("ProductTypeType", pProductTypeID);
            // Null and DBNull both mean not accommodation; any other value is converted to int and
            // compared with the Accommodation enum value.
            return lType != null && !(lType is DBNull) && Convert.ToInt32(lType) == (int)ProductTypeTypes.Accommodation;
        }

        public static int GetMaxPax(int pProductTypeID)
        {
            return DBUtils.SQLGetObjectZeroId(TypeValue("MaxPax", pProductTypeID));
        }

        public static string GetProductTypeNameFromProductID(int pProductID)
        {
            // Reaches the type through the product's ProductTypeID in a single joined query.
            return DBUtils.SQLObjectGetString(SdhQuery.Scalar("SELECT T.Name FROM SdlProducts P WITH (NOLOCK) INNER JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID=P.ProductTypeID WHERE P.ProductID=@ProductID",
                "@ProductID", pProductID).GetAwaiter().GetResult());
        }

        public static string GetProductTypeNameFromProductTypeID(int pProductTypeID)
        {
            return GetName(pProductTypeID);
        }

        /// <summary>
        /// Saves the product type (a new one when its ID is not positive).
        /// </summary>
        public static async Task<SdhProductTypeModel> Save(SdhProductTypeModel pProductType)
        {
            if (pProductType.ProductTypeID <= 0)
            {
                // The bare row gets only its ID, so the one UPDATE below fills in the rest for new
                // and existing types alike.
                pProductType.ProductTypeID = await SdlSequence.GetNextValue("SdlProductTypes");
                await SdhQuery.Execute("INSERT INTO SdlProductTypes (ProductTypeID) VALUES (@ProductTypeID)", "@ProductTypeID", pProductType.ProductTypeID);
            }
            // Every column is overwritten, so any field left unset on the model replaces what was
            // stored.
            await SdhQuery.Execute("UPDATE SdlProductTypes SET Name=@Name,Description=@Description,IsActive=@IsActive,Is24Hours=@Is24Hours,MaxPax=@MaxPax,ChildPolicy=@ChildPolicy,VideoLink=@VideoLink," +
                "DisplayDateTime=@DisplayDateTime,AlwaysVisible=@AlwaysVisible,InternetDescription=@InternetDescription,ProductTypeType=@ProductTypeType,IsConferenceRoom=@IsConferenceRoom,IsGhostRoom=@IsGhostRoom WHERE ProductTypeID=@ProductTypeID",
                "@Name", pProductType.Name, "@Description", pProductType.Description, "@IsActive", pProductType.IsActive, "@Is24Hours", pProductType.Is24Hours, "@MaxPax", pProductType.MaxPax,
                "@ChildPolicy", pProductType.ChildPolicy, "@VideoLink", pProductType.VideoLink, "@DisplayDateTime", DBUtils.SQLSetDateTimeParm(pProductType.DisplayDateTime), "@AlwaysVisible", pProductType.AlwaysVisible,
                "@InternetDescription", pProductType.InternetDescription, "@ProductTypeType", (int)pProductType.ProductTypeType, "@IsConferenceRoom", pProductType.IsConferenceRoom, "@IsGhostRoom", pProductType.IsGhostRoom,
                "@ProductTypeID", pProductType.ProductTypeID);
            return pProductType;
        }

        /// <summary>
        /// The product type with its main and sub categories: the names of the product type and
        /// of the further categories pCategoryID2 to pCategoryID5 (each not positive for none).
        /// </summary>
        public static ProductCategories GetAllMainAndSubCategories(int pProductTypeID, int pCategoryID2, int pCategoryID3, int pCategoryID4, int pCategoryID5)
        {
            // The product type's own name is read first; the further IDs only add whole type
            // models to Categories.
            ProductCategories lCategories = new ProductCategories { ProductTypeID = pProductTypeID, ProductTypeName = GetName(pProductTypeID), Categories = new List<SdhProductTypeModel>() };
            // IDs of 0 or less, and IDs with no type, are skipped; the rest keep the order 2 to 5,
            // so (0, 7, 0, 9) gives the types 7 and 9.
            foreach (int lID in new[] { pCategoryID2, pCategoryID3, pCategoryID4, pCategoryID5 })
            {
                SdhProductTypeModel lType = lID > 0 ? GetProductType(lID) : null;
                if (lType != null)
                {
                    lCategories.Categories.Add(lType);
                }
            }
            return lCategories;
        }

        /// <summary>
        /// The units of measurement of the kind (volumes or weights), the bulk ones if pIsBulk.
        /// </summary>
        public static List<Measurements> LoadMeasurements(MeasurementTypes pMeasurementType, bool pIsBulk)
        {
            // Volumes sort by AmountInML and weights by AmountInMG; a null IsBulk counts as 0, so
            // it matches when pIsBulk is false.
            string lSQL = pMeasurementType == MeasurementTypes.Volume ? "SELECT VolumeID,Name,AmountInML FROM SdlProductVolumes WITH (NOLOCK) WHERE ISNULL(IsBulk,0)=@Bulk ORDER BY AmountInML"
                : pMeasurementType == MeasurementTypes.Weight ? "SELECT WeightID,Name,AmountInMG FROM SdlProductWeights WITH (NOLOCK) WHERE ISNULL(IsBulk,0)=@Bulk ORDER BY AmountInMG" : null;
            List<Measurements> lList = new List<Measurements>();
            if (lSQL == null)
            {
                // Any measurement type other than volume or weight returns an empty list without
                // running a query.
                return lList;
            }
            foreach (System.Data.DataRow lRow in SdhQuery.Rows(lSQL, "@Bulk", pIsBulk).GetAwaiter().GetResult().Rows)
            {
                lList.Add(new Measurements { ID = DBUtils.SQLObjectGetId(lRow[0]), Name = DBUtils.SQLObjectGetString(lRow[1]), Amount = DBUtils.SQLObjectGetDecimal(lRow[2]) });
            }
            return lList;
        }

        private static object TypeValue(string pColumn, int pProductTypeID)
        {
            // pColumn is spliced into the SQL text, so callers pass column names written in this
            // class.
            return SdhQuery.Scalar("SELECT " + pColumn + " FROM SdlProductTypes WITH (NOLOCK) WHERE ProductTypeID=@ProductTypeID", "@ProductTypeID", pProductTypeID).GetAwaiter().GetResult();
        }

        private static async Task<List<SdhProductTypeModel>> Load(string pWhere, params object[] pParams)
        {
            List<SdhProductTypeModel> lTypes = new List<SdhProductTypeModel>();
            // pWhere goes between FROM and ORDER BY, so it must be empty or start with WHERE;
            // pParams carries the parameter name and value pairs it uses.
            foreach (System.Data.DataRow lRow in (await SdhQuery.Rows("SELECT ProductTypeID,Name,Description,IsActive,Is24Hours,MaxPax,ChildPolicy,VideoLink,DisplayDateTime,AlwaysVisible,InternetDescription,ProductTypeType,IsConferenceRoom,IsGhostRoom " +
                "FROM SdlProductTypes WITH (NOLOCK) " + pWhere + " ORDER BY Name", pParams)).Rows)
            {
                // Read once and used three times: stored as ProductTypeType and compared for
                // IsAccommodation and IsConference.
                ProductTypeTypes lKind = (ProductTypeTypes)DBUtils.SQLGetObjectZeroId(lRow[11]);
                lTypes.Add(new SdhProductTypeModel
                {
                    ProductTypeID = DBUtils.SQLObjectGetId(lRow[0]),
                    Name = DBUtils.SQLObjectGetString(lRow[1]),
                    Description = DBUtils.SQLObjectGetString(lRow[2]),
                    IsActive = DBUtils.SQLGetObjectBoolean(lRow[3]),
                    Is24Hours = DBUtils.SQLGetObjectBoolean(lRow[4]),
                    MaxPax = DBUtils.SQLGetObjectZeroId(lRow[5]),
                    ChildPolicy = DBUtils.SQLObjectGetString(lRow[6]),
                    VideoLink = DBUtils.SQLObjectGetString(lRow[7]),
                    DisplayDateTime = DBUtils.SQLObjectGetDateTime(lRow[8]),
                    AlwaysVisible = DBUtils.SQLGetObjectBoolean(lRow[9]),
                    InternetDescription = DBUtils.SQLObjectGetString(lRow[10]),
                    ProductTypeType = lKind,
                    IsAccommodation = lKind == ProductTypeTypes.Accommodation,
                    IsConference = lKind == ProductTypeTypes.Conference,
                    IsConferenceRoom = DBUtils.SQLGetObjectBoolean(lRow[12]),
                    IsGhostRoom = DBUtils.SQLGetObjectBoolean(lRow[13])
                });
            }
            return lTypes;
        }
    }
}
