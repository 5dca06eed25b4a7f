/*
 * Plain data holder for a deep link: title, description, link URI, an active flag and three string
 * key values, with no logic.
 */
using System;

namespace VelvaRia.Models
{
    public class DeepLinkItem
    {
        #region Public Properties

        public string Title { get; set; }

        public string Description { get; set; }

        public Uri AppLinkUri { get; set; }

        public bool IsLinkActive { get; set; }

        public string KeyValuesContentType { get; set; }

        public string KeyValuesAppName { get; set; }

        public string KeyValuesCompanyName { get; set; }

        #endregion
    }
}
