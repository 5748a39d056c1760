namespace Cyvanix.Cobitto
{
    /// <summary>
    /// A default name and an alternative one. Two Names are equal when both strings are equal,
    /// which Model.Join relies on to merge morphs of the same name.
    /// </summary>
    public class Names
    {
        public string Default { get; set; }
        public string Alternative { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as Names;
            return other != null && this.Default == other.Default && this.Alternative == other.Alternative;
        }

        public override int GetHashCode()
        {
            return (this.Default == null ? 0 : this.Default.GetHashCode()) * 31 + (this.Alternative == null ? 0 : this.Alternative.GetHashCode());
        }

        public static bool operator ==(Names a, Names b)
        {
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null);
            }
            return a.Equals(b);
        }

        public static bool operator !=(Names a, Names b)
        {
            return !(a == b);
        }
    }
}
