namespace Cyvanix.Cobitto
{
    /// <summary>
    /// Handed to Mesh.Validate by the code that draws the model; it holds nothing of its own.
    /// </summary>
    public class RenderingContext
    {
    }
}
