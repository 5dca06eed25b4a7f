/*
 * One catalog page: its number, its image address and the Angebote offers linked to it.
 */
using System.Collections.Generic;
using QualaLia.Schemas.Offers;

namespace QualaLia.Models
{
    public class PageModel
    {
        public int PageNumber { get; set; }

        public string ImageUrl { get; set; }

        public List<Angebote> Products { get; set; }
    }
}
