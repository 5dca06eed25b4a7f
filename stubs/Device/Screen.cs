// Stand-in for the phone's screen and touch: what Android would draw of the shown page is written as text (title,
// labels, fields, buttons, switches, list items, drawn canvases, the flyout and the open dialogs), and what can be touched or typed
// into is kept with the text it shows. It is made on the main thread, as Android draws there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using ZXing;
using ZXing.Common;

namespace StandInDevice
{
    internal sealed class Screen
    {
        private static readonly ConditionalWeakTable<Element, Dictionary<object, object>> ItemViews = new ConditionalWeakTable<Element, Dictionary<object, object>>();
        private static readonly ConditionalWeakTable<VisualElement, object> Shown = new ConditionalWeakTable<VisualElement, object>();
        private static readonly ConditionalWeakTable<SKCanvasView, string> Drawn = new ConditionalWeakTable<SKCanvasView, string>();
        private static readonly BindablePropertyKey IsFocusedKey = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>The text of the page that a web view has loaded (set by the phone's browser).</summary>
        public static readonly ConditionalWeakTable<WebView, string> PageTexts = new ConditionalWeakTable<WebView, string>();

        private readonly StringBuilder _text = new StringBuilder();
        private string _indent = string.Empty;
        private bool _bullet;
        private Action _itemTap;
        private Element _itemRoot;
        private bool _blocked;
        private string _title;
        private bool _titleBar;

        public Screen(Application app)
        {
            var main = app?.MainPage;
            if (main == null)
            {
                Line("(nothing on the screen)");
                return;
            }
            var top = main.Navigation.ModalStack.LastOrDefault() ?? main;
            Page = Leaf(top);
            Enable(main);
            foreach (var modal in main.Navigation.ModalStack)
                Enable(modal);
            var popups = PopupManager.Open;
            _blocked = popups.Count > 0;
            _title = Page.Title;
            var theme = app.Resources?.GetType().Name.Replace("Theme", string.Empty).ToLowerInvariant();
            Line("== " + (string.IsNullOrEmpty(_title) ? Page.GetType().Name : _title) + " == (" + theme + ")" + (Page.IsBusy || main.IsBusy ? " (loading)" : string.Empty));
            var bar = new List<string>();
            if (top is Shell shell)
                bar.Add(Touch("Menu", () => shell.FlyoutIsPresented = true));
            foreach (var item in Page.ToolbarItems)
                bar.Add(Touch(item.Text, ((IMenuItemController)item).Activate));
            if (bar.Count > 0)
                Line(string.Join(" ", bar.Select(b => "[" + b + "]")));
            if (top is Shell flyout && flyout.FlyoutIsPresented)
            {
                Line("-- menu (back closes it) --");
                Flyout(flyout);
            }
            else
            {
                if ((Shell.GetTitleView(Page) ?? NavigationPage.GetTitleView(Page)) is View titleView)
                {
                    _titleBar = true;
                    Enable(titleView);
                    Walk(titleView);
                    _titleBar = false;
                }
                if (Page is ContentPage content)
                    Walk(content.Content);
            }
            _blocked = false;
            foreach (var popup in popups)
            {
                Line("-- " + popup.Title + " --");
                if (!string.IsNullOrEmpty(popup.Message))
                    Line(popup.Message);
                if (popup.TakesText)
                    Line("(answer with the text to enter)");
                Line(string.Join(" ", popup.Buttons.Select(b => "[" + Touch(b, () => popup.Answer(b)) + "]")));
            }
        }

        /// <summary>The page shown: the top modal page, or the main page, down to its current page.</summary>
        public Page Page { get; }

        public string Text => _text.ToString();

        public List<(string Text, Action Tap)> Targets { get; } = new List<(string, Action)>();

        public List<(string Name, Action<string> Type)> Fields { get; } = new List<(string, Action<string>)>();

        public List<View> WebViews { get; } = new List<View>();

        private static Page Leaf(Page page)
        {
            switch (page)
            {
                case Shell shell:
                    var section = shell.CurrentItem?.CurrentItem;
                    if (section?.CurrentItem is IShellContentController content)
                        content.GetOrCreateContent();
                    return ((IShellSectionController)section)?.PresentedPage is Page presented ? Leaf(presented) : shell;
                case NavigationPage navigation:
                    return navigation.CurrentPage == null ? navigation : Leaf(navigation.CurrentPage);
                case FlyoutPage flyoutPage:
                    return Leaf(flyoutPage.Detail);
                case MultiPage<Page> multi:
                    return multi.CurrentPage == null ? multi : Leaf(multi.CurrentPage);
                default:
                    return page;
            }
        }

        /// <summary>What is shown counts as drawn: its alerts and layout go ahead, and registered renderers are made for it.</summary>
        private static void Enable(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                if (!Shown.TryGetValue(visual, out _))
                {
                    Shown.Add(visual, null);
                    if (Registrar.Registered.GetHandlerType(visual.GetType()) != null)
                        Platform.CreateRendererWithContext(visual, Forms.Context);
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Enable(child);
        }

        private void Line(string text)
        {
            _text.Append(_bullet ? _indent.Substring(2) + "- " : _indent).AppendLine(text);
            _bullet = false;
        }

        /// <summary>Keeps something that can be tapped (unless a dialog covers it); gives its text.</summary>
        private string Touch(string text, Action tap)
        {
            if (!_blocked && tap != null && !string.IsNullOrWhiteSpace(text))
                Targets.Add((text.Trim(), tap));
            return text;
        }

        /// <summary>The tap on a view: the nearest tap recognizer from it up to the page, else the list item it is in.</summary>
        private Action TapOf(Element element) => TapOf(element, out _);

        private Action TapOf(Element element, out Element holder)
        {
            for (holder = element; holder != null && !(holder is Page); holder = holder.Parent)
            {
                // One tap here fires a recognizer whatever its NumberOfTapsRequired, unlike
                // Xamarin.Forms, which waits for that many taps.
                if (holder is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                    return view.IsEnabled ? () => tap.SendTapped(view) : null;
                if (holder == _itemRoot)
                    return _itemTap;
            }
            return null;
        }

        /// <summary>An image is shown when it is what a tap hits: no text shares its tap.</summary>
        private Action ImageTap(Element image)
        {
            var tap = TapOf(image, out var holder);
            return tap != null && !Texts(holder).Any() ? tap : null;
        }

        private static IEnumerable<string> Texts(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return Enumerable.Empty<string>();
            if (element is Label label && !string.IsNullOrWhiteSpace(label.Text ?? label.FormattedText?.ToString()))
                return new[] { label.Text };
            return ((IElementController)element).LogicalChildren.SelectMany(Texts);
        }

        private void Walk(Element element)
        {
            if (element == null || (element is VisualElement visual && !visual.IsVisible))
                return;
            switch (element)
            {
                case Label label:
                    var spans = label.FormattedText?.Spans;
                    var text = spans != null ? string.Concat(spans.Select(s => s.Text)) : label.Text;
                    if (string.IsNullOrWhiteSpace(text) || (_titleBar && text == _title))
                        return;
                    Line(Touch(text, TapOf(label)));
                    foreach (var span in spans ?? Enumerable.Empty<Span>())
                        if (span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer spanTap)
                            Touch(span.Text, () => spanTap.SendTapped(label));
                    return;
                case Button button:
                    var name = string.IsNullOrEmpty(button.Text) ? Source(button.ImageSource) : button.Text;
                    Line("[" + (button.IsEnabled ? Touch(name, ((IButtonController)button).SendClicked) : name + " (off)") + "]");
                    return;
                case ImageButton imageButton:
                    Line("[" + Touch(Source(imageButton.Source), ((IButtonController)imageButton).SendClicked) + "]");
                    return;
                case Entry entry:
                    Input(entry, entry.Placeholder, entry.IsPassword);
                    return;
                case Editor editor:
                    Input(editor, editor.Placeholder, false);
                    return;
                case SearchBar searchBar:
                    Input(searchBar, searchBar.Placeholder, false);
                    return;
                case Switch toggle:
                    Line(Name(toggle, null) + ": (" + (toggle.IsToggled ? "on" : "off") + ")");
                    if (toggle.IsEnabled)
                        Touch(Name(toggle, null), () => toggle.IsToggled = !toggle.IsToggled);
                    return;
                case CheckBox box:
                    Line(Name(box, null) + ": (" + (box.IsChecked ? "x" : " ") + ")");
                    Touch(Name(box, null), () => box.IsChecked = !box.IsChecked);
                    return;
                case Picker picker:
                    var pickerName = Name(picker, picker.Title);
                    Line(pickerName + ": [" + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : string.Empty) + "] of " + string.Join(", ", picker.Items));
                    // A value that is none of the items sets the index to -1 and clears the
                    // choice. Android's picker dialog only offers the items.
                    Fields.Add((pickerName, value => picker.SelectedIndex = picker.Items.IndexOf(value)));
                    return;
                case Image image:
                    if (image.Source != null && ImageTap(image) is Action imageTap)
                        Line("<" + Touch(Source(image.Source), imageTap) + ">");
                    return;
                case WebView webView:
                    WebViews.Add(webView);
                    Line("web: " + (Url(webView) ?? "(page)"));
                    var page = webView.Source is HtmlWebViewSource html ? Regex.Replace(html.Html ?? string.Empty, "<[^>]*>", " ") : PageTexts.TryGetValue(webView, out var loaded) ? loaded : null;
                    foreach (var pageLine in Wrap(page))
                        Line("  " + pageLine);
                    if (WebForm.Loaded.TryGetValue(webView, out var forms))
                        forms.ForEach(form => form.Draw(text => Line("  " + text), Touch, Fields));
                    return;
                case SKCanvasView canvas:
                    Canvas(canvas);
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        Line("(loading)");
                    return;
                case ItemsView items:
                    Items(items);
                    return;
                case Mapsui.UI.Forms.MapView map:
                    Line("map:");
                    foreach (var pin in map.Pins)
                        Line(string.Format(CultureInfo.InvariantCulture, "  pin: {0} at {1:0.#####},{2:0.#####}", (pin.Label + " " + pin.Address).Trim(), pin.Position.Latitude, pin.Position.Longitude));
                    return;
                case ListView list:
                    List(list);
                    return;
            }
            if (element is View other && Platform.GetRenderer(other)?.View is Android.Webkit.WebView native)
            {
                WebViews.Add(other);
                Line("web: " + native.Url);
                return;
            }
            if (element.GetType().GetProperty("Source")?.GetValue(element) is string svg && ((IElementController)element).LogicalChildren.Count == 0)
            {
                var tap = ImageTap(element);
                if (tap != null)
                    Line("<" + Touch(svg, tap) + ">");
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child);
        }

        /// <summary>The address a web view shows: its source's, else the one its native renderer loaded (LoadUrl).</summary>
        public static string Url(WebView webView) => (webView.Source as UrlWebViewSource)?.Url ?? (Platform.GetRenderer(webView)?.View as Android.Webkit.WebView)?.Url;

        /// <summary>A canvas gets its requested size (else the display's) and paints; its line is what it drew: a barcode is read back with ZXing.Net.</summary>
        private void Canvas(SKCanvasView canvas)
        {
            if (!Drawn.TryGetValue(canvas, out _))
            {
                Drawn.Add(canvas, null);
                canvas.PaintSurface += (s, e) =>
                {
                    using (var image = e.Surface.Snapshot())
                    using (var bitmap = new SKBitmap(e.Info.Width, e.Info.Height, SKColorType.Bgra8888, SKAlphaType.Premul))
                    using (var paper = new SKCanvas(bitmap))
                    {
                        paper.Clear(SKColors.White);
                        paper.DrawImage(image, 0, 0);
                        var source = new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                        var barcode = new BarcodeReaderGeneric { Options = new DecodingOptions { TryHarder = true } }.Decode(source);
                        Drawn.AddOrUpdate(canvas, barcode == null ? "(drawing)" : "barcode: " + barcode.Text);
                    }
                };
            }
            if (canvas.Width <= 0 || canvas.Height <= 0)
            {
                var display = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
                canvas.Layout(new Rectangle(0, 0, canvas.WidthRequest > 0 ? canvas.WidthRequest : display.Width / display.Density, canvas.HeightRequest > 0 ? canvas.HeightRequest : display.Height / display.Density));
            }
            if (Drawn.TryGetValue(canvas, out var drawn) && drawn != null)
                Line(drawn);
        }

        private static string Name(VisualElement element, string label)
        {
            return new[] { label, element.AutomationId, element.StyleId }.FirstOrDefault(s => !string.IsNullOrEmpty(s)) ?? element.GetType().Name;
        }

        private static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                default:
                    return source == null ? "image" : source.GetType().Name;
            }
        }

        private static IEnumerable<string> Wrap(string text)
        {
            var words = Regex.Replace(System.Net.WebUtility.HtmlDecode(text ?? string.Empty), @"\s+", " ").Trim();
            for (var i = 0; i < words.Length && i < 2000; i += 100)
                yield return words.Substring(i, Math.Min(100, words.Length - i));
        }

        private void Input(InputView input, string placeholder, bool password)
        {
            var name = Name(input, placeholder);
            Line(name + ": [" + (password ? new string('•', input.Text?.Length ?? 0) : input.Text) + "]");
            if (!input.IsEnabled || input.IsReadOnly || _blocked)
                return;
            Fields.Add((name, value =>
            {
                // As on Android: the field takes the focus, gets the text, and "done" leaves it and completes it.
                var controller = (IVisualElementController)input;
                controller.SetValueFromRenderer(IsFocusedKey, true);
                input.Text = value;
                controller.SetValueFromRenderer(IsFocusedKey, false);
                (input as Entry)?.SendCompleted();
                (input as SearchBar)?.OnSearchButtonPressed();
            }));
        }

        private void Items(ItemsView view)
        {
            if (view is StructuredItemsView structured)
                Header(view, structured.Header, structured.HeaderTemplate);
            var items = view.ItemsSource?.Cast<object>().Where(i => i != null).ToList() ?? new List<object>();
            if (items.Count == 0)
            {
                if (view.EmptyView is View empty)
                    Walk(empty);
                else if (view.EmptyView != null)
                    Line(view.EmptyView.ToString());
            }
            else if (view is CarouselView carousel)
            {
                var position = Math.Max(0, Math.Min(carousel.Position, items.Count - 1));
                Line($"({position + 1}/{items.Count})");
                Item(view, items[position], view.ItemTemplate, null);
            }
            else
            {
                var grouped = (view as GroupableItemsView)?.IsGrouped == true;
                foreach (var item in items)
                {
                    if (grouped)
                    {
                        Item(view, item, ((GroupableItemsView)view).GroupHeaderTemplate, null);
                        foreach (var child in ((IEnumerable)item).Cast<object>())
                            Item(view, child, view.ItemTemplate, Select(view, child));
                    }
                    else
                    {
                        Item(view, item, view.ItemTemplate, Select(view, item));
                    }
                }
                Forget(view, items);
            }
            if (view is StructuredItemsView footer)
                Header(view, footer.Footer, footer.FooterTemplate);
        }

        private static Action Select(ItemsView view, object item)
        {
            if (!(view is SelectableItemsView selectable) || selectable.SelectionMode == SelectionMode.None)
                return null;
            return () =>
            {
                if (selectable.SelectionMode == SelectionMode.Multiple)
                    selectable.SelectedItems.Add(item);
                else
                    selectable.SelectedItem = item;
            };
        }

        private void Header(ItemsView view, object header, DataTemplate template)
        {
            if (header is View headerView)
                Walk(headerView);
            else if (template != null)
                Walk(ItemView(view, template, header ?? view.BindingContext, template) as View);
            else if (header != null)
                Line(header.ToString());
        }

        private void List(ListView list)
        {
            var items = list.ItemsSource?.Cast<object>().Where(i => i != null).ToList() ?? new List<object>();
            for (var i = 0; i < items.Count; i++)
            {
                var index = i;
                var cell = ItemView(list, items[i], items[i], list.ItemTemplate) as Cell;
                Item(list, items[i], null, () => list.NotifyRowTapped(index, cell), cell);
            }
            Forget(list, items);
        }

        /// <summary>Writes one list entry: the view its template makes for it (kept while the item is listed), or its text.</summary>
        private void Item(Element container, object item, DataTemplate template, Action select, object made = null)
        {
            var saved = (_indent, _itemTap, _itemRoot);
            made = made ?? (template == null ? null : ItemView(container, item, item, template));
            var view = made as View ?? (made as ViewCell)?.View;
            _indent += "  ";
            _bullet = true;
            _itemTap = select;
            _itemRoot = view;
            if (made is TextCell textCell)
                Line(Touch(textCell.Text, select) + (string.IsNullOrEmpty(textCell.Detail) ? string.Empty : " " + textCell.Detail));
            else if (view == null)
                Line(Touch(item?.ToString(), select));
            else
                Walk(view);
            _bullet = false;
            (_indent, _itemTap, _itemRoot) = saved;
        }

        /// <summary>The view that a template makes for an item (kept under the key while it is listed), bound to the item.</summary>
        private static object ItemView(Element container, object key, object item, DataTemplate template)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, container);
            if (template == null || key == null)
                return null;
            var views = ItemViews.GetOrCreateValue(container);
            if (!views.TryGetValue(key, out var made))
            {
                made = template.CreateContent();
                if (made is BindableObject bindable)
                    bindable.BindingContext = item;
                if (made is Element element)
                    element.Parent = container;
                views[key] = made;
            }
            if (made is Element shown)
                Enable(shown);
            return made;
        }

        /// <summary>Drops the views of items no longer listed, as a list recycles its rows.</summary>
        private static void Forget(Element container, List<object> items)
        {
            if (!ItemViews.TryGetValue(container, out var views))
                return;
            foreach (var gone in views.Keys.Where(k => !(k is DataTemplate) && !items.Contains(k)).ToList())
                views.Remove(gone);
        }

        private void Flyout(Shell shell)
        {
            var controller = (IShellController)shell;
            if (controller.FlyoutHeader != null)
                Enable(controller.FlyoutHeader);
            Walk(controller.FlyoutHeader);
            foreach (var group in controller.GenerateFlyoutGrouping())
            {
                foreach (var element in group)
                {
                    var view = ItemView(shell, element, element, controller.GetFlyoutItemDataTemplate(element)) as View;
                    var saved = (_itemTap, _itemRoot);
                    _itemTap = () => controller.OnFlyoutItemSelected(element);
                    _itemRoot = view;
                    if (view == null)
                        Line(Touch((element as BaseShellItem)?.Title ?? (element as MenuItem)?.Text, _itemTap));
                    else
                        Walk(view);
                    (_itemTap, _itemRoot) = saved;
                }
            }
            Walk(controller.FlyoutFooter);
        }
    }
}
