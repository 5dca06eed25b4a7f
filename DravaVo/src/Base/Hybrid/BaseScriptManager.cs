/*
 * Base for a hybrid web view's script host: it holds pending script resources, a result converter
 * and a caller-supplied JavaScript evaluator. Setting CurrentUrl first lets the subclass react
 * through OnCurrentUrlChanged, then raises Navigating for the new page. Execute passes each script
 * to whatever delegate EvaluateJavaScript holds, so that delegate must be set before any call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DravaVo.Base.Hybrid
{
    public abstract class BaseScriptManager : IScriptManager, IDisposable
    {
        #region Fields
        /// <summary>
        /// Last-in, first-out: the resource pushed most recently comes off first, and LeftInQueue
        /// reports how many are held.
        /// </summary>
        protected Stack<string> _queue;
        protected ScriptResultConverter _converter;
        private IScriptLoader _scriptLoader;
        private Func<string, Task<string>> _evaluateJavaScript;
        private string _currentUrl;

        #endregion

        #region Events

        public event EventHandler SiteLoaded;
        public event EventHandler SiteLoadFailed;

        #endregion

        #region Public properties

        public int LeftInQueue => _queue.Count;
        public bool IsRunning => false;
        /// <summary>
        /// Created on first read and reused on every later read.
        /// </summary>
        public IScriptLoader ScriptLoader => _scriptLoader ?? (_scriptLoader = new BaseScriptLoader());
        public Func<string, Task<string>> EvaluateJavaScript { get => _evaluateJavaScript; set => _evaluateJavaScript = value; }
        public string CurrentUrl
        {
            get => _currentUrl;
            set
            {
                _currentUrl = value;
                OnCurrentUrlChanged();
                RaiseNavigatingEvent();
            }
        }

        public event EventHandler<WebNavigatingEventArgs> Navigating;
        #endregion

        #region Constructors

        public BaseScriptManager()
        {
            Init();
        }

        #endregion

        #region Implementation
        private void Init()
        {
            _queue = new Stack<string>();
            _converter = new ScriptResultConverter();
        }

        public void RaiseNavigatingEvent()
        {
            // The navigation source is null and the URL is the value just stored, so subscribers
            // see the new address.
            this.Navigating?.Invoke(this, new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, _currentUrl));
        }

        public void AddToQueue(string scriptResources)
        {
            _queue.Push(scriptResources);
        }

        public async Task<string> Execute(string script)
        {
            // Throws NullReferenceException if EvaluateJavaScript has not been assigned.
            return await this.EvaluateJavaScript.Invoke(script);
        }

        protected abstract void OnCurrentUrlChanged();

        #endregion


        #region IDisposable

        public void Dispose()
        {
        }
        #endregion
    }

}
