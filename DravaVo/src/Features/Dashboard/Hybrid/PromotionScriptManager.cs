using System;
using DravaVo.Base.Hybrid;

namespace DravaVo.Features.Dashboard.Hybrid
{
    /// <summary>
    /// Script manager of the promotion page: follows the web view's address and tells whether it shows the game of
    /// GameUrl (the same address, any query) or a page the game led to.
    /// </summary>
    public class PromotionScriptManager : BaseScriptManager
    {
        public string GameUrl { get; set; }

        public bool IsGamePage { get; private set; }

        protected override void OnCurrentUrlChanged()
        {
            IsGamePage = !string.IsNullOrEmpty(GameUrl) && CurrentUrl != null
                && CurrentUrl.Split('?')[0].Equals(GameUrl.Split('?')[0], StringComparison.OrdinalIgnoreCase);
        }
    }
}
