/*
 * Drawing modes as integers, from Inherit at 0 to Unlit at 8.
 */
namespace Cyvanix.Cobitto
{
    public enum DrawingStyle : int
    {
        Inherit,
        Default,
        TextureCoordinate,
        Normal,
        BoneWeight,
        WireFrame,
        Depth,
        SolidColor,
        Unlit,
    }
}
