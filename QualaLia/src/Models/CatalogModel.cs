/*
 * Holds one catalog ready for display. It reuses the descriptive fields of SpecialCatalog under
 * the same names and adds a Kind that tells store and special catalogs apart. Its Pages list pairs
 * each page image with the offers on that page.
 */
using System;
using System.Collections.Generic;

namespace QualaLia.Models
{
    public class CatalogModel
    {
        public string Name { get; set; }

        public CatalogType Kind { get; set; }

        public string Group { get; set; }

        public string Bkz { get; set; }

        public string Url { get; set; }

        public string Pdf { get; set; }

        public string Size { get; set; }

        public int NumberOfPages { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int Week { get; set; }

        public string ImageIntroURL { get; set; }

        public string WebUrl { get; set; }

        public DateTime ValidFromDate { get; set; }

        public DateTime ValidUntilDate { get; set; }

        public DateTime DisplayFromDate { get; set; }

        public DateTime DisplayUntilDate { get; set; }

        /// <summary>
        /// Unlike SpecialCatalog.Pages, which is only a count, this is the list of page entries.
        /// NumberOfPages holds the count separately.
        /// </summary>
        public List<PageModel> Pages { get; set; }
    }
}
