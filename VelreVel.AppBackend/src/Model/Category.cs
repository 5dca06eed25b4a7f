using System.Collections.Generic;

namespace VelreVel.AppBackend.Model
{
    /// <summary>
    /// An offer category as the backend sends it (names as on the wire).
    /// </summary>
    public class Category
    {
        /// <summary>
        /// Property names match the wire fields exactly, since no attribute renames them.
        /// </summary>
        public string href { get; set; }
        public string id { get; set; }
        public string titel { get; set; }
        public string typ { get; set; }
        public string parent { get; set; }
        /// <summary>
        /// pos and count_offers arrive as strings and must be parsed before any arithmetic.
        /// </summary>
        public string pos { get; set; }
        public string icon_url { get; set; }
        public string count_offers { get; set; }
        public string mobile_ad_image { get; set; }
        public string mobile_ad_url { get; set; }
        public string anchor { get; set; }
    }

    public class CategorySchemaModel
    {
        public string Stat { get; set; }
        public CategoryResultModel Result { get; set; }
    }

    public class CategoryResultModel
    {
        /// <summary>
        /// Stays null when the result has no Kategorien field.
        /// </summary>
        public List<Category> Kategorien { get; set; }
    }
}
