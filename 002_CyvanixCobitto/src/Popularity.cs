/*
 * Holds fan and star flags and the fan, star and "you rock" counts.
 */
namespace Cyvanix.Cobitto
{
    public class Popularity
    {
        public bool Fan { get; set; }
        public bool Star { get; set; }
        public int FanCount { get; set; }
        public int StarCount { get; set; }
        public int YouRockCount { get; set; }
    }
}
