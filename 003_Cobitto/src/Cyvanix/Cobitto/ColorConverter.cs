namespace Cyvanix.Cobitto
{
    public static class ColorConverter
    {
        /// <summary>
        /// Converts a 0xAARRGGBB value to a colour.
        /// </summary>
        public static UnityEngine.Color ToColor(uint argb)
        {
            return new UnityEngine.Color(((argb >> 16) & 0xff) / 255f, ((argb >> 8) & 0xff) / 255f, (argb & 0xff) / 255f, (argb >> 24) / 255f);
        }
    }
}
