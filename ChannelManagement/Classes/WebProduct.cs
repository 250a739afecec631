/*
 * Represents a product as it is held on the web side and loads a venue's products from there.
 * GetWebProducts awaits the product array for a venue, then maps each entry with Map into a new
 * list, keeping the array's order.
 */
using Infrastructure.Common.PMS2WEB.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ChannelManagement.Classes
{
    public class WebProduct
    {
        public bool DisplayOnWeb { get; set; }
        public int ProductTypeID { get; set; }
        public List<int> ImagesLoaded { get; set; }
        public int MaxQuantity { get; set; }
        public int ProductID { get; set; }
        public int PMSProductID { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }
        public int ChannelID { get; set; }
        public int VenueID { get; set; }

        /// <summary>
        /// Copies each property by name; ImagesLoaded is assigned the same list reference, so both
        /// objects share one list of image IDs.
        /// </summary>
        public static WebProduct Map(OnlineProductModel pProduct)
        {
            return new WebProduct()
            {
                ChannelID = pProduct.ChannelID,
                Code = pProduct.Code,
                Description = pProduct.Description,
                DisplayOnWeb = pProduct.DisplayOnWeb,
                ImagesLoaded = pProduct.ImagesLoaded,
                MaxQuantity = pProduct.MaxQuantity,
                PMSProductID = pProduct.PMSProductID,
                Price = pProduct.Price,
                ProductID = pProduct.ProductID,
                ProductTypeID = pProduct.ProductTypeID,
                Type = pProduct.Type,
                VenueID = pProduct.VenueID
            };
        }

        /// <summary>
        /// Returns an empty list rather than null when the load gives null or no products;
        /// exceptions from the load are not caught here and reach the caller.
        /// </summary>
        public static async Task<List<WebProduct>> GetWebProducts(int pVenueID, int pChannelID)
        {
            OnlineProductModel[] products = await Products.LoadProductsFromWeb(pVenueID);

            List<WebProduct> result = new List<WebProduct>();
            if (products != null && products.Length > 0)
            {
                for (int i = 0; i < products.Length; i++)
                {
                    result.Add(Map(products[i]));
                }
            }

            return result;
        }
    }
}
