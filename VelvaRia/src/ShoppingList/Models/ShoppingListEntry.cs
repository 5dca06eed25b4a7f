using System;

namespace VelvaRia.ShoppingList.Models
{
    /// <summary>
    /// Plain data for one shopping-list item, serialized with its list as JSON.
    /// </summary>
    public class ShoppingListEntry
    {
        /// <summary>
        /// Liefert oder legt den Wert für die Eigenschaft "Text" fest.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Liefert oder legt den Wert für die Eigenschaft "IsCompleted" fest.
        /// </summary>
        public bool IsCompleted { get; set; }

        /// <summary>
        /// Parameterless constructor lets Json.NET create entries when reading stored lists.
        /// </summary>
        public ShoppingListEntry()
        {
            
        }

        /// <summary>
        /// Initialisiert ein ShoppingListEntry mit den angegebenen Funktionswerten.
        /// </summary>
        /// <param name="text">Der Text.</param>
        /// <param name="isCompleted">Sind die Elemente erledigt?</param>
        public ShoppingListEntry(string text, bool isCompleted = false)
        {
            var tag = $"{this}.ctor";
            try
            {
                Text = text;
                IsCompleted = isCompleted;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
