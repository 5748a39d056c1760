namespace Cyvanix.Cobitto
{
    /// <summary>
    /// Lerp is the only value, so it is also the default.
    /// </summary>
    public enum AnimationBlend
    {
        /// <summary>
        /// 2つの変形の間を線形補正で表示する。
        /// </summary>
        Lerp,
    }
}
