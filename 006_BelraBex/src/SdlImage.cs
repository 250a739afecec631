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
        public static Task Delete(int pImageID)
        {
            throw new NotImplementedException();
        }

        public static Task DeleteGalleryImages()
        {
            throw new NotImplementedException();
        }

        public static Task<SdlImageModel> Load(int pImageID)
        {
            throw new NotImplementedException();
        }

        public static Task<List<SdlImageModel>> LoadGalleryImages()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The image as the web services sent it, in the venue's form.
        /// </summary>
        public static SdlImageModel Map(Infrastructure.Common.PMS2WEB.Structs.ImageStruct pImage)
        {
            throw new NotImplementedException();
        }

        public static Task<SdlImageModel> Save(SdlImageModel pImage)
        {
            throw new NotImplementedException();
        }
    }
}
