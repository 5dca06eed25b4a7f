using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DravaVo.Features.ShoppingList.Views;
using EventBus;
using Tests.App;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.ShoppingList.Models;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using VelvaRiaApp = Tests.VelvaRia.App;

namespace Tests.ShoppingList
{
    /// <summary>
    /// The screens as the host shows them: the app's services started against the server, German texts, and a
    /// shell whose first page is the shopping-list overview (as in AppShell), loaded by an activity so that
    /// alerts, action sheets and prompts reach PopupManager.
    /// </summary>
    internal static class Screen
    {
        private sealed class Host : FormsAppCompatActivity
        {
            public Host(Xamarin.Forms.Application app)
            {
                LoadApplication(app);
            }
        }

        public static Shell Start()
        {
            // The screen of the test before is left, so its pages disappear and drop their handlers (they would act on this one).
            if (Shell.Current != null)
            {
                OnMain(() => Shell.Current.Navigation.PopToRootAsync(false));
            }
            var app = AppSetup.NewApplication();
            VelvaRiaApp.Start();
            TortaRex.Analytics.Instance.Init(Guid.NewGuid().ToString(), trackingAllowed: false);
            AppSetup.SwitchTo("de", "ViewsStoreDetailPageChangeStoreButtonText", "Markt wechseln");
            var shell = new Shell { Items = { new ShoppingListOverviewPage() } };
            app.MainPage = shell;
            new Host(app);
            return shell;
        }

        public static void OnMain(Action action) => Device.InvokeOnMainThreadAsync(action).Wait();

        public static void OnMain(Func<Task> action) => Device.InvokeOnMainThreadAsync(action).Wait();

        /// <summary>Opens the page on top of the shell as the app does (modal or pushed) and gives it.</summary>
        public static T Show<T>(T page, bool modal = true) where T : Page
        {
            OnMain(() => modal ? Shell.Current.Navigation.PushModalAsync(page) : Shell.Current.Navigation.PushAsync(page));
            return page;
        }

        /// <summary>Answers the open dialog with this title (or, for a prompt, types the text).</summary>
        public static void Answer(string title, string answer)
        {
            Assert.True(Wait.For(() => PopupManager.Open.Any(p => p.Title == title)),
                $"no dialog '{title}', open: {string.Join(", ", PopupManager.Open.Select(p => p.Title))}");
            PopupManager.Open.First(p => p.Title == title).Answer(answer);
        }

        /// <summary>The elements below this one, depth first, read on the main thread (which adds and removes them).</summary>
        public static IEnumerable<Element> All(Element element)
        {
            if (Device.IsInvokeRequired)
            {
                List<Element> all = null;
                OnMain(() => all = All(element).ToList());
                return all;
            }
            return ((IElementController)element).LogicalChildren.SelectMany(c => new[] { c }.Concat(All(c)));
        }

        /// <summary>The texts the page shows: labels, buttons and entries.</summary>
        public static List<string> Texts(Element element)
        {
            return All(element).Select(e => (e as Label)?.Text ?? (e as Button)?.Text ?? (e as Entry)?.Text).Where(t => t != null).ToList();
        }

        /// <summary>Creates a list as the "+" tile of the overview does, answering the name prompt; gives it.</summary>
        public static ShoppingListModel CreateList(string name)
        {
            MessageBus.Instance.Publish(new CreateShoppingListEvent(true));
            Answer("Neue Einkaufsliste", name);
            Assert.True(Wait.For(() => List(name) != null));
            return List(name);
        }

        /// <summary>The list of this name, read on the main thread (which changes the lists).</summary>
        public static ShoppingListModel List(string name)
        {
            ShoppingListModel list = null;
            OnMain(() => list = Gateway.Instance.ShoppingList.ShoppingListCollection.SingleOrDefault(l => l.Name == name));
            return list;
        }

        /// <summary>Types the text into the entry as a user does: focus, text, leave.</summary>
        public static void Type(Entry entry, string text)
        {
            OnMain(() =>
            {
                ((IElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                entry.Text = text;
                ((IElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            });
        }
    }
}
