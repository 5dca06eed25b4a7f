// Stand-in for Xamarin.Forms.Platform.Android: FormsAppCompatActivity hands the app to the host
// (FormsAppCompatActivity.LoadedApplication), records its app links (AndroidAppLinks.Links) and turns the activity's
// lifecycle, Back and app-link intents into the app's; renderers registered with ExportRenderer are created for their
// elements when the host asks Platform (CreateRendererWithContext); nothing is drawn. The dialogs that would be drawn
// (Xamarin.Forms' alerts, action sheets and prompts, and AlertDialogs) stay open in PopupManager until the host
// answers them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using AndroidX.AppCompat.App;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android.AppLinks;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        private Application _application;
        private bool _started;
        private bool _stopped;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>The app that the last activity loaded; the host shows its pages.</summary>
        public static Application LoadedApplication { get; private set; }

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            LoadedApplication = application;
            application.SetAppIndexingProvider(new AndroidAppIndexProvider());
            application.DescendantAdded += (sender, e) => EnablePlatform(e.Element);
            application.ModalPushing += (sender, e) => EnablePlatform(e.Modal);
            EnablePlatform(application);
            CheckForAppLink(Intent);
        }

        /// <summary>Nothing is drawn, so every element of the app counts as shown: its alerts and layout go ahead.</summary>
        private static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren)
                EnablePlatform(child);
        }

        protected internal override void OnStart()
        {
            base.OnStart();
            if (_application == null)
                return;
            if (!_started)
                _application.SendStart();
            else if (_stopped)
                _application.SendResume();
            _started = true;
            _stopped = false;
        }

        protected internal override void OnStop()
        {
            base.OnStop();
            if (_application == null || _stopped)
                return;
            _stopped = true;
            _application.SendSleep();
        }

        protected internal override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            CheckForAppLink(intent);
        }

        public override void OnBackPressed()
        {
            if (_application?.MainPage?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            _application?.TriggerThemeChanged(new AppThemeChangedEventArgs(_application.RequestedTheme));
        }

        private void CheckForAppLink(Intent intent)
        {
            if (_application == null || intent?.Action != Intent.ActionView || string.IsNullOrWhiteSpace(intent.DataString))
                return;
            _application.SendOnAppLinkRequestReceived(new Uri(intent.DataString));
        }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        /// <summary>The native view that shows the element.</summary>
        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement NewElement { get; }

        public TElement OldElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : IVisualElementRenderer where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        /// <summary>
        /// The native view here is Control itself, unlike Xamarin.Forms, where the renderer is an
        /// Android view group that holds Control and is what View gives.
        /// </summary>
        global::Android.Views.View IVisualElementRenderer.View => Control;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TView)element);

        public void SetElement(TView element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, element));
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
                SetNativeControl(new global::Android.Webkit.WebView(Context));
            LoadSource();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                LoadSource();
        }

        private void LoadSource()
        {
            // Only URL sources load here. An HtmlWebViewSource leaves the native view as it was,
            // unlike Xamarin.Forms, whose renderer loads the HTML too.
            if (Element?.Source is UrlWebViewSource source)
                Control.LoadUrl(source.Url);
        }
    }

    public static class Platform
    {
        private static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> _renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        /// <summary>Creates the renderer registered (ExportRenderer) for the element's type and gives it the element; null if none is.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
            // An element type with no registered renderer gets null here, unlike Xamarin.Forms,
            // which falls back to a default renderer.
            if (renderer == null)
                return null;
            renderer.SetElement(element);
            _renderers.AddOrUpdate(element, renderer);
            return renderer;
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element) => _renderers.TryGetValue(element, out var renderer) ? renderer : null;
    }

    /// <summary>An alert, action sheet, prompt or native dialog that is open until the host answers it.</summary>
    public sealed class Popup
    {
        private readonly Action<string> _answer;

        internal Popup(string title, string message, IEnumerable<string> buttons, bool takesText, Action<string> answer)
        {
            Title = title;
            Message = message;
            Buttons = new List<string>(buttons).FindAll(b => b != null);
            TakesText = takesText;
            _answer = answer;
        }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons { get; }

        /// <summary>A prompt: its answer is the typed text, or its cancel button (null).</summary>
        public bool TakesText { get; }

        /// <summary>Taps the button with this text (or, for a prompt, enters the text); the answer runs on the main thread.</summary>
        public void Answer(string text)
        {
            if (!TakesText && !((List<string>)Buttons).Contains(text))
                throw new ArgumentException($"'{text}' is none of the buttons: {string.Join(", ", Buttons)}");
            if (!PopupManager.Remove(this))
                throw new InvalidOperationException("The dialog has already been answered.");
            new Handler(Looper.MainLooper).Post(() => _answer(text));
        }
    }

    /// <summary>The dialogs open on the screen, oldest first (Xamarin.Forms' alerts, action sheets and prompts, and AlertDialogs).</summary>
    public static class PopupManager
    {
        private static readonly List<Popup> _open = new List<Popup>();
        private static readonly object _subscriber = new object();

        public static IReadOnlyList<Popup> Open
        {
            get
            {
                lock (_open)
                    return _open.ToArray();
            }
        }

        internal static void Show(Popup popup)
        {
            lock (_open)
                _open.Add(popup);
        }

        internal static bool Remove(Popup popup)
        {
            lock (_open)
                return _open.Remove(popup);
        }

        internal static void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(_subscriber, Page.AlertSignalName, (page, a) =>
                Show(new Popup(a.Title, a.Message, new[] { a.Accept, a.Cancel }, false, text => a.SetResult(text == a.Accept))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(_subscriber, Page.ActionSheetSignalName, (page, a) =>
            {
                var buttons = new List<string> { a.Destruction };
                buttons.AddRange(a.Buttons ?? Array.Empty<string>());
                buttons.Add(a.Cancel);
                Show(new Popup(a.Title, null, buttons, false, a.SetResult));
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(_subscriber, Page.PromptSignalName, (page, a) =>
                Show(new Popup(a.Title, a.Message, new[] { a.Accept, a.Cancel }, true, text => a.SetResult(text == a.Cancel ? null : text))));
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppLinks
{
    public class AndroidAppIndexProvider : IAppIndexingProvider
    {
        public IAppLinks AppLinks { get; } = new AndroidAppLinks();
    }

    /// <summary>Stand-in for Xamarin.Forms.AppLinks: the links the app registers are recorded here (Links) for the host.</summary>
    public class AndroidAppLinks : IAppLinks
    {
        private static readonly List<IAppLinkEntry> _links = new List<IAppLinkEntry>();

        public static IReadOnlyList<IAppLinkEntry> Links
        {
            get
            {
                lock (_links)
                    return _links.ToArray();
            }
        }

        public static void Init(global::Android.App.Activity activity)
        {
        }

        public void RegisterLink(IAppLinkEntry appLink)
        {
            lock (_links)
            {
                _links.RemoveAll(l => l.AppLinkUri == appLink.AppLinkUri);
                _links.Add(appLink);
            }
        }

        public void DeregisterLink(IAppLinkEntry appLink) => DeregisterLink(appLink.AppLinkUri);

        public void DeregisterLink(Uri appLinkUri)
        {
            lock (_links)
                _links.RemoveAll(l => l.AppLinkUri == appLinkUri);
        }
    }
}
