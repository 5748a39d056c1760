namespace Cyvanix.Cobitto
{
    /// <summary>
    /// Reads a value of an item (its name, whether it is enabled or collapsed) each time it is drawn.
    /// </summary>
    public delegate T GetHandler<T>();
}
