namespace Cyvanix.Cobitto.Net
{
    /// <summary>
    /// The kind of a list entry; the value is the stop level the entry is built with (see
    /// ItemFolder.TestStop): layout and display entries 0, which the selection passes over, and
    /// buttons and fields 2.
    /// </summary>
    public enum FolderType
    {
        Default = 0,
        BeginVertical = 0,
        Button = 2,
    }
}
