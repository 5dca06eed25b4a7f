using System;
using System.Linq;
using DravaVo.Features.ShoppingList.ViewModels;
using DravaVo.Features.ShoppingList.Views;
using EventBus;
using VelvaRia;
using VelvaRia.Events;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Tests.ShoppingList
{
    public class ShoppingListTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own list name in the shared,
        /// persisted collection.
        /// </summary>
        private readonly string _name = "Liste " + Guid.NewGuid().ToString("N");
        private readonly ShoppingListOverviewPageViewModel _overview;

        public ShoppingListTests()
        {
            // The overview view model is taken from the first page of a freshly started screen,
            // once per test.
            _overview = (ShoppingListOverviewPageViewModel)Screen.Start().CurrentPage.BindingContext;
        }

        private ShoppingListPage Open()
        {
            var page = Screen.Show(new ShoppingListPage(Screen.CreateList(_name)), modal: false);
            // The list model arrives after the page is shown, so it is waited for before the page
            // is used.
            Assert.True(Wait.For(() => ((ShoppingListPageViewModel)page.BindingContext).ShoppingList != null));
            return page;
        }

        [Fact]
        public void ItemsAreAddedEditedTickedAndRemovedAndTheListIsKeptAcrossARestart()
        {
            var view = Screen.All(Open()).OfType<ShoppingListView>().Single();
            Screen.Type(view.FindByName<Entry>("NewItemEntry"), "Milch");
            Screen.Type(view.FindByName<Entry>("NewItemEntry"), "Brot");
            Screen.Type(view.FindByName<Entry>("NewItemEntry"), "Eier");
            Assert.True(Wait.For(() => Screen.All(view).OfType<ShoppingListViewItem>().Count() == 3));
            var items = Screen.All(view).OfType<ShoppingListViewItem>().ToList();
            Assert.Equal(new[] { "Milch", "Brot", "Eier" }, items.Select(i => i.FindByName<Entry>("EditEntry").Text));

            Screen.Type(items[0].FindByName<Entry>("EditEntry"), "Hafermilch");
            Screen.OnMain(() => items[1].OnCompletedFrameTapped(null, EventArgs.Empty));
            Screen.OnMain(() => items[2].OnCompletedFrameTapped(null, EventArgs.Empty));
            // After the "Erledigt" heading the ticked items follow in the order they were ticked.
            Assert.True(Wait.For(() => Screen.Texts(view).SkipWhile(t => t != "Erledigt").SequenceEqual(new[] { "Erledigt", "Brot", "Eier" })));
            // Eier was ticked last, so it is the last item.
            var eggs = Screen.All(view).OfType<ShoppingListViewItem>().Last();
            Screen.OnMain(() => eggs.OnRemoveEntryTapped(null, EventArgs.Empty));

            // Reading ShoppingList after setting it to null must give a new component, or the next
            // line throws. Loading from storage then stands in for a restart.
            Gateway.Instance.ShoppingList = null;
            Gateway.Instance.ShoppingList.Start();
            Gateway.Instance.ShoppingList.LoadShoppingListCollection();
            var kept = Screen.List(_name);
            // Expected: the edited name is kept, the removed Eier is gone, and Brot stays
            // completed.
            Assert.Equal("Hafermilch", kept.Entries.Single().Text);
            Assert.Equal("Brot", kept.CompletedEntries.Single().Text);
        }

        [Fact]
        public void ListIsRenamedAndDeleted()
        {
            var vm = (ShoppingListPageViewModel)Open().BindingContext;
            Screen.OnMain(() => vm.OnMenuIconTappedCommand.Execute(null));
            Screen.Answer("Was möchtest du tun?", "Liste umbenennen");
            Screen.Answer("Liste umbenennen", _name + " neu");
            Assert.True(Wait.For(() => Screen.List(_name + " neu") != null));

            Screen.OnMain(() => vm.OnMenuIconTappedCommand.Execute(null));
            Screen.Answer("Was möchtest du tun?", "Liste löschen");
            Screen.Answer("Liste löschen", "Ja");
            // A stack of one means the deleted list's page has been popped back to the root.
            Assert.True(Wait.For(() => Screen.List(_name + " neu") == null && Shell.Current.Navigation.NavigationStack.Count == 1));
            Assert.DoesNotContain(_name, Preferences.Get("shoppingListCollection", ""));
        }

        [Fact]
        public void EmptyOrTakenNameCreatesNoList()
        {
            // Creating the list first makes its name taken for the second attempt.
            Screen.CreateList(_name);
            var count = Gateway.Instance.ShoppingList.ShoppingListCollection.Count;
            Assert.True(Wait.For(() => !_overview.IsShoppingListTapped));
            MessageBus.Instance.Publish(new CreateShoppingListEvent(true));
            // A name of only a space must create nothing.
            Screen.Answer("Neue Einkaufsliste", " ");
            Assert.True(Wait.For(() => !_overview.IsShoppingListTapped));

            MessageBus.Instance.Publish(new CreateShoppingListEvent(true));
            Screen.Answer("Neue Einkaufsliste", _name);
            Screen.Answer("Name vergeben", "OK");
            // After the "Name vergeben" notice the name prompt comes back, and it is cancelled
            // here.
            Screen.Answer("Neue Einkaufsliste", "Abbrechen");
            Assert.True(Wait.For(() => !_overview.IsShoppingListTapped));
            Assert.Equal(count, Gateway.Instance.ShoppingList.ShoppingListCollection.Count);
        }
    }
}
