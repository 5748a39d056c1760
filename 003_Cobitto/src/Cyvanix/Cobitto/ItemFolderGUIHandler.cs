namespace Cyvanix.Cobitto
{
    /// <summary>
    /// Draws one list entry; returns true when the entry was activated or took the focus, and the
    /// list then selects it.
    /// </summary>
    public delegate bool ItemFolderGUIHandler(ItemFolder item, bool selected);
}
