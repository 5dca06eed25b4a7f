/*
 * Holds one shopping list's name, flags and two entry collections, and notifies bindings when a
 * property is set. Each property setter goes through SetProperty, which stores the value and
 * raises PropertyChanged. The four-argument constructor hooks both collections so that any change
 * to either one is forwarded to the gateway's shopping-list save.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VelvaRia.ShoppingList.Models
{
    public class ShoppingListModel : INotifyPropertyChanged
    {
        private string _name;
        private bool _isLastItem;
        private bool _isSelected;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value);
            }
        }
        public bool IsLastItem
        {
            get
            {
                return _isLastItem;
            }
            set
            {
                SetProperty(ref _isLastItem, value);
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetProperty(ref _isSelected, value);
            }
        }

        /// <summary>
        /// Reassigning either collection later does not move the CollectionChanged subscription to
        /// the new collection.
        /// </summary>
        public ObservableCollection<ShoppingListEntry> Entries { get; set; }
        public ObservableCollection<ShoppingListEntry> CompletedEntries { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigns and notifies every time, even when the new value equals the old one.
        /// </summary>
        protected void SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            storage = value;
            RaisePropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Nothing is raised when the name is null or no handler is attached.
            if (propertyName != null)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Leaves both collections null and unsubscribed, so changes to entries are not saved.
        /// </summary>
        public ShoppingListModel()
        {

        }

        public ShoppingListModel(string name, ObservableCollection<ShoppingListEntry> entries, ObservableCollection<ShoppingListEntry> completedEntries, bool isLastItem = false)
        {
            // The class does not override ToString, so this yields the full type name plus
            // ".ctor".
            string ctx = this + ".ctor";
            try
            {
                Name = name;
                Entries = entries;
                CompletedEntries = completedEntries;
                IsLastItem = isLastItem;

                // A null collection throws here and the exception is caught below, leaving the
                // fields assigned so far in place.
                Entries.CollectionChanged += SaveShoppingListEntry;
                CompletedEntries.CollectionChanged += SaveShoppingListEntry;
            }
            catch (Exception e)
            {
                Track.Exception(ctx, e);
                return;
            }
        }

        public void SaveShoppingListEntry(object sender, EventArgs e)
        {
            // Receives the changed collection as sender.
            Gateway.Instance.ShoppingList.SaveShoppingListCollection(sender, e);
        }
    }
}
