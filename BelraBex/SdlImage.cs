/*
 * Stores, reads and deletes venue images in SdlImages. All reads go through load with the shared
 * cSelect column list, and all single-parameter writes go through execute, which always binds
 * @ImageID. Save allocates an ID from SdlSequence when needed, replaces the row and reads it back
 * through Load. Map turns an image received from the web services into a model that Save can
 * store.
 */
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// An image kept by the venue.
    /// </summary>
    public class SdlImage
    {
        /// <summary>
        /// load reads these columns by position, so this column order must match the indexes there.
        /// </summary>
        private const string cSelect = "SELECT ImageID,Image,BDCTagID,IsMain,Amenity,Caption,IsGalleryImage FROM SdlImages WITH (NOLOCK)";

        public static async Task Delete(int pImageID)
        {
            await execute("DELETE FROM SdlImages WHERE ImageID = @ImageID", pImageID);
        }

        public static async Task DeleteGalleryImages()
        {
            // The 0 is only there because execute always adds @ImageID; this statement does not
            // use it.
            await execute("DELETE FROM SdlImages WHERE IsGalleryImage = 1", 0);
        }

        /// <summary>
        /// The image pImageID; null when there is none.
        /// </summary>
        public static async Task<SdlImageModel> Load(int pImageID)
        {
            List<SdlImageModel> images = await load(cSelect + " WHERE ImageID = @ImageID", pImageID);
            // Only the first row is used, and no row gives null.
            return images.Count == 0 ? null : images[0];
        }

        public static Task<List<SdlImageModel>> LoadGalleryImages()
        {
            // As in DeleteGalleryImages, the 0 fills an @ImageID parameter that this query does
            // not use.
            return load(cSelect + " WHERE IsGalleryImage = 1 ORDER BY ImageID", 0);
        }

        /// <summary>
        /// The image as the web services sent it, in the venue's form.
        /// </summary>
        public static SdlImageModel Map(Infrastructure.Common.PMS2WEB.Structs.ImageStruct pImage)
        {
            // ImageID and IsGalleryImage are not copied from pImage.
            return new SdlImageModel { Image = pImage.Image, BDCTagID = pImage.TagID, IsMain = pImage.IsMain, Amenity = pImage.Amenity, Caption = pImage.Caption };
        }

        /// <summary>
        /// Saves the image (a new one when its ID is below 1) and answers it as saved.
        /// </summary>
        public static async Task<SdlImageModel> Save(SdlImageModel pImage)
        {
            // IDs below 1 (0 or negative) mark an unsaved image. They get the next SdlImages
            // sequence value, which is written back into pImage.
            if (pImage.ImageID < 1)
            {
                pImage.ImageID = await SdlSequence.GetNextValue("SdlImages");
            }
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // Delete and insert run in one command, so an existing row is replaced whole and a
                // new ID simply inserts.
                DB.CreateCommand("DELETE FROM SdlImages WHERE ImageID = @ImageID; INSERT INTO SdlImages (ImageID,Image,BDCTagID,IsMain,Amenity,Caption,IsGalleryImage) VALUES (@ImageID,@Image,@BDCTagID,@IsMain,@Amenity,@Caption,@IsGalleryImage)");
                DB.AddParameter("@ImageID", DbType.Int32, pImage.ImageID);
                DB.AddParameter("@Image", DbType.Binary, pImage.Image);
                DB.AddParameter("@BDCTagID", DbType.Int32, pImage.BDCTagID);
                DB.AddParameter("@IsMain", DbType.Boolean, pImage.IsMain);
                DB.AddParameter("@Amenity", DbType.String, pImage.Amenity);
                DB.AddParameter("@Caption", DbType.String, pImage.Caption);
                DB.AddParameter("@IsGalleryImage", DbType.Boolean, pImage.IsGalleryImage);
                await DB.ExecuteNonQuery();
            }
            // Reading back returns the row as the database now holds it, not the object passed in.
            return await Load(pImage.ImageID);
        }

        private static async Task execute(string pSQL, int pImageID)
        {
            await SdhQuery.Execute(pSQL, "@ImageID", pImageID);
        }

        private static Task<List<SdlImageModel>> load(string pSQL, int pImageID)
        {
            return SdhQuery.Items(pSQL, async (DB, SQLdta) => new SdlImageModel
            {
                ImageID = await DB.SQLGetId(SQLdta, 0),
                Image = await SQLdta.IsDBNullAsync(1) ? null : (byte[])SQLdta.GetValue(1),
                BDCTagID = await DB.SQLGetId(SQLdta, 2),
                IsMain = await DB.SQLGetBoolean(SQLdta, 3),
                Amenity = await DB.SQLGetString(SQLdta, 4),
                Caption = await DB.SQLGetString(SQLdta, 5),
                IsGalleryImage = await DB.SQLGetBoolean(SQLdta, 6)
            }, "@ImageID", pImageID);
        }
    }
}
