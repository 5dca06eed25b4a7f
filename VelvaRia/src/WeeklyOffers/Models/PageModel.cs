/*
 * Represents one catalog page for display. The converting constructor copies the page number and
 * image URL, then wraps each library offer in a Product, in order, inside an observable
 * collection. page.Products must be non-null or the loop throws.
 */
using System.Collections.ObjectModel;
using QualaLia.Schemas.Offers;

namespace VelvaRia.WeeklyOffers.Models
{
    public class PageModel
    {
        public PageModel()
        {
        }
        public PageModel(QualaLia.Models.PageModel page)
        {
            PageNumber = page.PageNumber;
            ImageUrl = page.ImageUrl;
            Products = new ObservableCollection<Product>();
            foreach (var item in page.Products)
            {
                Products.Add(new Product(item));
            }
        }

        public int PageNumber { get; set; }
        public string ImageUrl { get; set; }
        public ObservableCollection<Product> Products { get; set; }
    }
}
