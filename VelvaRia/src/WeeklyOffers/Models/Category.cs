/*
 * Holds one offer category for display, filled from a backend category whose lowercase fields are
 * copied onto the matching properties.
 */
using System;
using Newtonsoft.Json;

namespace VelvaRia.WeeklyOffers.Models
{
    public class Category
    {
        public bool IsSelectedItem { get; set; }
        public string Href { get; set; }
        public string Id { get; set; }
        public string Title { get; set; }
        public string TitleLabel { get; set; }
        public string Type { get; set; }
        public string Parent { get; set; }
        public string Pos { get; set; }
        public string IconUrl { get; set; }
        public string CountOffers { get; set; }
        public string MobileAdImage { get; set; }
        public string MobileAdUrl { get; set; }
        public string Anchor { get; set; }

        public Category()
        {
        }

        /// <summary>
        /// TitleLabel and IsSelectedItem are not set here. They keep their defaults, null and
        /// false, unless assigned afterwards. A null category argument throws on the first read.
        /// </summary>
        public Category(VelreVel.AppBackend.Model.Category category)
        {
            Href = category.href;
            Id = category.id;
            Title = category.titel;
            Type = category.typ;
            Parent = category.parent;
            Pos = category.pos;
            IconUrl = category.icon_url;
            CountOffers = category.count_offers;
            MobileAdImage = category.mobile_ad_image;
            MobileAdUrl = category.mobile_ad_url;
            Anchor = category.anchor;
        }
    }
}
