/*
 * Backs the page of a single shopping list. It moves entries between the list's open and completed
 * collections in response to entry operations from the message bus, and offers rename and delete
 * from a menu. The constructor clears earlier subscribers to ShoppingListEntryOperationEvent
 * before subscribing, so only the newest instance reacts until UnsubscribeEvents drops it. The
 * menu handler shows an action sheet and dispatches either to rename, which prompts again until a
 * free name is given, or to delete. Delete asks for confirmation and publishes
 * RemoveShoppingListEvent; the overview view model's handler then pops the page and drops the
 * list. ShoppingList must be assigned before any of this runs, since each path dereferences it.
 */
using EventBus;
using EventBus.Interfaces;

using TortaRex;

using DravaVo.Base;
using DravaVo.Base.ViewModels;
using DravaVo.Resources;

using VelvaRia;
using VelvaRia.Events;
using VelvaRia.ShoppingList.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Xamarin.Forms;

namespace DravaVo.Features.ShoppingList.ViewModels
{
    public class ShoppingListPageViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Mirrors whether CompletedEntries holds any item. It is recomputed after each entry
        /// operation.
        /// </summary>
        private bool _isAnyProductCompleted;
        private ShoppingListModel _shoppingList;
        /// <summary>
        /// Refilled with the two option labels each time the menu opens.
        /// </summary>
        private List<string> _listOptions;
        #endregion

        #region Properties

        private ISubscription<ShoppingListEntryOperationEvent> ShoppingListEntryOperationSub { get; set; }

        public bool IsAnyProductCompleted
        {
            get { return _isAnyProductCompleted; }
            set { SetProperty(ref _isAnyProductCompleted, value); }
        }

        public ShoppingListModel ShoppingList
        {
            get => _shoppingList;
            set => SetProperty(ref _shoppingList, value);
        }

        public List<string> ListOptions
        {
            get => _listOptions;
            set => SetProperty(ref _listOptions, value);
        }

        #endregion

        public ShoppingListPageViewModel()
        {
            IsAnyProductCompleted = false;
            SubscribeEvents();
        }

        private void SubscribeEvents()
        {
            // Clearing first means an entry operation is handled by only the most recently created
            // page view model, not once for every instance created so far.
            MessageBus.Instance.ClearSubscriptions(typeof(ShoppingListEntryOperationEvent));
            ShoppingListEntryOperationSub = MessageBus.Instance.Subscribe<ShoppingListEntryOperationEvent>(OnShoppingListEntryOperationReceived);
        }

        /// <summary>
        /// Removes only this instance's subscription. Callers must invoke it themselves, since
        /// nothing in this class does.
        /// </summary>
        public void UnsubscribeEvents()
        {
            MessageBus.Instance.UnSubscribe(ShoppingListEntryOperationSub);
        }

        /// <summary>
        /// The prompt opens with the current name. A free, non-empty name is stored and the gateway
        /// collection is saved. A taken name, including the unchanged current one, or an empty
        /// entry shows the name-in-use alert and prompts again. Cancel gives null and ends without
        /// any change.
        /// </summary>
        private async void RenameListCommandAction()
        {
            string tag = this?.ToString() + ".RenameListCommandAction";
            try
            {
                string shoppingListName = await Application.Current.MainPage.DisplayPromptAsync((string)Application.Current.Resources["ViewsShoppingListPageUpdateListPromptTitle"], (string)Application.Current.Resources["ViewsShoppingListPageUpdateListPromptMessage"], (string)Application.Current.Resources["ViewsShoppingListPageUpdateListPromptButtonOk"], (string)Application.Current.Resources["ViewsShoppingListPageUpdateListPromptButtonCancel"], this.ShoppingList.Name, -1, null, this.ShoppingList.Name);
                if (IsShoppingListNameAvailable(shoppingListName) && !string.IsNullOrEmpty(shoppingListName))
                {
                    // Rename ShoppingList
                    this.ShoppingList.Name = shoppingListName;
                    // After the rename, the gateway list is found by the new name, which the
                    // availability check kept unique, and the collection is then saved.
                    Gateway.Instance.ShoppingList.ShoppingListCollection.Where(x => x.Name.Equals(ShoppingList.Name)).FirstOrDefault().Name = ShoppingList.Name;
                    Gateway.Instance.ShoppingList.SaveShoppingListCollection(this, new EventArgs());
                }
                else if (!IsShoppingListNameAvailable(shoppingListName) && !string.IsNullOrEmpty(shoppingListName))
                {
                    await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["ViewsShoppingListPageNameAlreadyInUseAlertTitle"], (string)Application.Current.Resources["ViewsShoppingListPageNameAlreadyInUseAlertMessage"], (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                    // Not awaited: the new prompt runs as a separate call while this one finishes.
                    RenameListCommandAction();
                }
                else if (shoppingListName == "")
                {
                    await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["ViewsShoppingListPageNameAlreadyInUseAlertTitle"], (string)Application.Current.Resources["ViewsShoppingListPageNameAlreadyInUseAlertMessage"], (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                    RenameListCommandAction();
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        private async void RemoveListCommandAction()
        {
            string tag = this?.ToString() + ".RemoveListCommandAction";
            try
            {
                // Only a confirmed answer publishes the remove event.
                bool answer = await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["ViewsShoppingListPageDeleteListPromptTitle"], (string)Application.Current.Resources["ViewsShoppingListPageDeleteListPromptMessage"], (string)Application.Current.Resources["ViewsShoppingListPageDeleteListPromptAnswerYes"], (string)Application.Current.Resources["ViewsShoppingListPageDeleteListPromptAnswerNo"]);

                if (answer)
                {
                    MessageBus.Instance.Publish(new RemoveShoppingListEvent(this.ShoppingList, true));
                    Analytics.Instance.OnCustomEvent(CustomEvents.ShoppinglistDeleteList);
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// A new Command is built each time the property is read.
        /// </summary>
        public ICommand OnMenuIconTappedCommand => new Command(OnMenuIconTappedAction);

        public async void OnMenuIconTappedAction()
        {
            string tag = this?.ToString() + ".OnMenuIconTappedCommand";
            try
            {
                ListOptions = new List<string>();
                ListOptions.Add((string)Application.Current.Resources["ViewsShoppingListPageChooseOptionPromptUpdate"]);
                ListOptions.Add((string)Application.Current.Resources["ViewsShoppingListPageChooseOptionPromptDelete"]);

                // The answer is the label of the pressed option. Cancel or dismissal matches
                // neither label, so nothing runs.
                string answer = await Application.Current.MainPage.DisplayActionSheet((string)Application.Current.Resources["ViewsShoppingListPageChooseOptionPromptTitle"], (string)Application.Current.Resources["ViewsShoppingListPageChooseOptionPromptAnswerCancel"], null, ListOptions.ToArray());
                if(answer == (string)Application.Current.Resources["ViewsShoppingListPageChooseOptionPromptUpdate"])
                {
                    RenameListCommandAction();
                }
                else if(answer == (string)Application.Current.Resources["ViewsShoppingListPageChooseOptionPromptDelete"])
                {
                    RemoveListCommandAction();
                }
            }
            catch(Exception e)
            {
                Track.Exception(tag, e);
            }
        }

  
        /// <summary>
        /// Same rule as the overview's check: an ordinal, case-sensitive match against every
        /// gateway list name. A null collection or an exception gives false.
        /// </summary>
        private bool IsShoppingListNameAvailable(string name)
        {
            string tag = this?.ToString() + ".IsShoppingListNameAvailable";

            try
            {
                if (Gateway.Instance.ShoppingList.ShoppingListCollection == null)
                {
                    return false;
                }

                foreach (ShoppingListModel list in Gateway.Instance.ShoppingList.ShoppingListCollection)
                {
                    if (list.Name.Equals(name))
                    {
                        return false;
                    }

                }
                return true;
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
                return false;
            }
        }

        /// <summary>
        /// Keeps the rule that an entry with IsCompleted false sits in Entries and one with
        /// IsCompleted true sits in CompletedEntries. A null event or a null entry is ignored.
        /// </summary>
        public void OnShoppingListEntryOperationReceived(ShoppingListEntryOperationEvent e)
        {
            string tag = this?.ToString() + ".OnShoppingListEntryOperationReceived";
            try
            {
                if (e == null || e.Entry == null)
                {
                    return;
                }

                switch (e.Operation)
                {
                    case ShoppingListEntryOperation.Create:
                        {
                            this.ShoppingList.Entries.Add(e.Entry);
                            Analytics.Instance.OnCustomEvent(CustomEvents.ShoppinglistAddToList);
                        }
                        break;

                    case ShoppingListEntryOperation.TextChange:
                        {
                            // A text change that leaves the entry blank deletes it from the
                            // collection its completion state puts it in. Any other text change
                            // leaves both collections as they are.
                            if (string.IsNullOrWhiteSpace(e.Entry.Text))
                            {
                                if (e.Entry.IsCompleted)
                                {
                                    this.ShoppingList.CompletedEntries.Remove(e.Entry);
                                }
                                else
                                {
                                    this.ShoppingList.Entries.Remove(e.Entry);
                                }
                            }
                        }

                        break;

                    case ShoppingListEntryOperation.ToggleIsComplete:
                        {
                            // Flips the flag and moves the entry to the other collection. Example:
                            // an open entry becomes completed, leaves Entries and is appended to
                            // the end of CompletedEntries.
                            if (!e.Entry.IsCompleted)
                            {
                                e.Entry.IsCompleted = true;

                                this.ShoppingList.Entries.Remove(e.Entry);
                                this.ShoppingList.CompletedEntries.Add(e.Entry);
                            }
                            else
                            {
                                e.Entry.IsCompleted = false;

                                this.ShoppingList.CompletedEntries.Remove(e.Entry);
                                this.ShoppingList.Entries.Add(e.Entry);
                            }
                        }

                        break;

                    case ShoppingListEntryOperation.Remove:
                        {
                            // Removes from CompletedEntries only, so an open entry sent with
                            // Remove stays in Entries.
                            this.ShoppingList.CompletedEntries.Remove(e.Entry);
                            Toast.MakeText((string)Application.Current.Resources["ViewsShoppingListPageToastProductRemovedFromListText"], 3);
                            Analytics.Instance.OnCustomEvent(CustomEvents.ShoppinglistRemoveFromList);
                        }

                        break;

                    default:
                        break;
                }

                // Recomputed after every handled operation. For example, removing the last
                // completed entry turns it false.
                IsAnyProductCompleted = this.ShoppingList.CompletedEntries.Count > 0;

                // Only text changes call SaveShoppingListEntry here. The other operations change
                // the collections without this call.
                if (e.Operation == ShoppingListEntryOperation.TextChange)
                {
                    this.ShoppingList.SaveShoppingListEntry(this, new EventArgs());
                }
            }
            catch (Exception err)
            {
                Track.Exception(tag, err);
            }
        }
    }
}
