/*
 * Builds the app-side catalog from a library CatalogModel. The constructor copies the scalar
 * fields one to one, narrows the kind to two values, and wraps each page in the app's own
 * PageModel inside an observable collection. The parameterless constructor leaves every property
 * at its default, including a null Pages, so code that reads pages must handle that case.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using QualaLia.Models;

namespace VelvaRia.WeeklyOffers.Models
{
    public class Catalog
    {
        public Catalog()
        {
        }
        /// <summary>
        /// Expects a non-null model whose Pages list is also non-null, because SetPages iterates it
        /// and a null list throws. Fields are copied before pages are converted, so a throwing page
        /// conversion leaves a partly filled object that the caller never receives.
        /// </summary>
        public Catalog(CatalogModel catalogModel)
        {
            Name = catalogModel.Name;
            SetKind(catalogModel.Kind);
            Group = catalogModel.Group;
            Bkz = catalogModel.Bkz;
            Url = catalogModel.Url;
            Pdf = catalogModel.Pdf;
            Size = catalogModel.Size;
            NumberOfPages = catalogModel.NumberOfPages;
            Width = catalogModel.Width;
            Height = catalogModel.Height;
            Week = catalogModel.Week;
            ImageIntroURL = catalogModel.ImageIntroURL;
            WebUrl = catalogModel.WebUrl;
            ValidFromDate = catalogModel.ValidFromDate;
            ValidUntilDate = catalogModel.ValidUntilDate;
            DisplayFromDate = catalogModel.DisplayFromDate;
            DisplayUntilDate = catalogModel.DisplayUntilDate;
            SetPages(catalogModel.Pages);
        }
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
        public ObservableCollection<PageModel> Pages { get; set; }

        /// <summary>
        /// Replaces Pages with a fresh collection on each call and converts every library page in
        /// its original order. The observable collection raises change notifications for later adds
        /// and removes.
        /// </summary>
        void SetPages(List<QualaLia.Models.PageModel> pages)
        {
            Pages = new ObservableCollection<PageModel>();
            foreach (var item in pages)
            {
                Pages.Add(new PageModel(item));
            }
        }
        /// <summary>
        /// Only SpecialCatalog maps to SpecialCatalog; every other library value becomes
        /// StoreCatalog.
        /// </summary>
        void SetKind(QualaLia.Models.CatalogType kind)
        {
            if (kind == QualaLia.Models.CatalogType.SpecialCatalog)
            {
                Kind = CatalogType.SpecialCatalog;
            }
            else
            {
                Kind = CatalogType.StoreCatalog;
            }
        }
    }
}
