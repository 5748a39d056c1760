namespace Cyvanix.Cobitto.UI
{
    /// <summary>
    /// Draws one list entry knowing its list and index; returns true when the entry was activated
    /// or took the focus, and the list then selects it.
    /// </summary>
    public delegate bool ItemListGUIHandler(ItemList list, int index, ItemFolder item, bool selected);
}
