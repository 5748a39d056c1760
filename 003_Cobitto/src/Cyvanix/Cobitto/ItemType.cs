namespace Cyvanix.Cobitto
{
    /// <summary>
    /// The kind of a focusable entry; the value is the stop level the entry is built with (see
    /// ItemFolder.TestStop), so both kinds stop the selection for up/down and left/right moves.
    /// </summary>
    public enum ItemType
    {
        NamePage = 2,
        Button = 2,
    }
}
