namespace VelvaRia.ShoppingList.Models
{
    /// <summary>
    /// Values follow declaration order, from 0 (Add) to 5 (ToggleIsComplete), so inserting a member
    /// renumbers those after it.
    /// </summary>
    public enum ShoppingListEntryOperation
    {
        Add,
        Complete,
        Create,
        Remove,
        TextChange,
        ToggleIsComplete
    }
}
