/*
 * Extends the Xamarin.Forms WebView with bindable properties that expose commands and a script
 * manager to bindings, and keeps that manager's CurrentUrl in step with navigation. Most
 * properties use OneWayToSource, so values set on the view flow out to the bound source, such as
 * the two navigating commands the constructor creates. The Navigating handler is attached at
 * construction; the register and unregister commands let a bound model detach it and attach it
 * again without ever having it subscribed twice.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DravaVo.Base.Hybrid
{
    public class HybridView : WebView
    {
        /// <summary>
        /// OneWayToSource: a string-to-Task&lt;string&gt; delegate assigned to this property on the
        /// view is pushed out to the binding source.
        /// </summary>
        public static BindableProperty EvaluateJavaScriptProperty = BindableProperty.Create("EvaluateJavaScript",
            typeof(Func<string, Task<string>>),
            typeof(HybridView),
            defaultBindingMode: BindingMode.OneWayToSource);

        public static readonly BindableProperty ScriptManagerProperty = BindableProperty.Create(nameof(ScriptManager), typeof(IScriptManager), typeof(HybridView), default(IScriptManager), BindingMode.OneWayToSource);
        /// <summary>
        /// ResponseCommand and PlatformSource keep the default one-way mode, so their values flow
        /// from the binding source into the view.
        /// </summary>
        public static readonly BindableProperty ResponseCommandProperty = BindableProperty.Create(nameof(ResponseCommand), typeof(Command), typeof(HybridView), default(Command));
        public static readonly BindableProperty ReloadCommandProperty = BindableProperty.Create(nameof(ReloadCommand), typeof(Command<string>), typeof(HybridView), default(Command<string>), BindingMode.OneWayToSource);
        public static readonly BindableProperty PlatformSourceProperty = BindableProperty.Create(nameof(PlatformSource), typeof(string), typeof(HybridView), default(string));
        public static readonly BindableProperty StopCommandProperty = BindableProperty.Create(nameof(StopCommand), typeof(Command), typeof(HybridView), default(Command), BindingMode.OneWayToSource);
        public static readonly BindableProperty RegisterNavigatingCommandProperty = BindableProperty.Create(nameof(RegisterNavigatingCommand), typeof(Command), typeof(HybridView), defaultBindingMode: BindingMode.OneWayToSource);
		public static readonly BindableProperty UnregisterNavigatingCommandProperty = BindableProperty.Create(nameof(UnregisterNavigatingCommand), typeof(Command), typeof(HybridView), defaultBindingMode: BindingMode.OneWayToSource);

		public Func<string, Task<string>> EvaluateJavaScript
		{
			get { return (Func<string, Task<string>>)GetValue(EvaluateJavaScriptProperty); }
			set { SetValue(EvaluateJavaScriptProperty, value); }
		}

		public IScriptManager ScriptManager
        {
            get { return (IScriptManager)GetValue(ScriptManagerProperty); }
            set { SetValue(ScriptManagerProperty, value); }
        }

        public Command ResponseCommand
        {
            get
            {
                return (Command)GetValue(ResponseCommandProperty);
            }
            set
            {
                SetValue(ResponseCommandProperty, value);
            }
        }

        public Command<string> ReloadCommand
        {
            get
            {
                return (Command<string>)GetValue(ReloadCommandProperty);
            }
            set
            {
                SetValue(ReloadCommandProperty, value);
            }
        }

        public string PlatformSource
        {
            get
            {
                return (string)GetValue(PlatformSourceProperty);
            }
            set
            {
                SetValue(PlatformSourceProperty, value);
            }
        }

        public Command StopCommand
        {
            get
            {
                return (Command)GetValue(StopCommandProperty);
            }
            set
            {
                SetValue(StopCommandProperty, value);
            }
        }

        public Command RegisterNavigatingCommand
		{
			get { return (Command)GetValue(RegisterNavigatingCommandProperty); }
			set { SetValue(RegisterNavigatingCommandProperty, value); }
		}

		public Command UnregisterNavigatingCommand
		{
			get { return (Command)GetValue(UnregisterNavigatingCommandProperty); }
			set { SetValue(UnregisterNavigatingCommandProperty, value); }
		}

		public HybridView()
		{
			Init();
		}

		private void Init()
		{
			// Created here and published through OneWayToSource bindings, so a bound source
			// receives these commands once the bindings are applied.
			RegisterNavigatingCommand = new Command(OnRegisterNavigatingEvent);
            UnregisterNavigatingCommand = new Command(OnUnregisterNavigatingEvent);

			Navigating += OnNavigating;
		}

        public void OnNavigating(object sender, WebNavigatingEventArgs e)
        {                      
            // Nothing is recorded while no ScriptManager is set; otherwise each navigation
            // overwrites CurrentUrl with the target URL as the navigation starts.
            if(ScriptManager != null)
            {                
                ScriptManager.CurrentUrl = e.Url;
            }            
        }

        protected void OnRegisterNavigatingEvent()
        {
            // Removing first keeps the handler attached at most once; removing an unattached
            // handler does nothing, so calling this repeatedly, or after the constructor's
            // subscription, leaves exactly one subscription.
            OnUnregisterNavigatingEvent();
            Navigating += OnNavigating;
        }

        protected void OnUnregisterNavigatingEvent()
        {
            // After this, ScriptManager.CurrentUrl stops tracking navigation until the register
            // command runs.
            Navigating -= OnNavigating;
        }
    }
}
