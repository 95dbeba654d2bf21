using System;

namespace Talroza.SpriteAlphaMask.Core.Model
{
    /// <summary>
    /// Represents an interval of <see cref="SpriteRenderer"/> sortingOrder values.
    /// The interval is inclusive, meaning that both From and To values are included in the interval. 
    /// </summary>
    [Serializable]
    public struct SortingOrderInterval
    {
        /// <summary>
        /// Values are stored as given. From is not checked to be at most To.
        /// </summary>
        public SortingOrderInterval(int fromValue, int toValue)
        {
            this.From = fromValue;
            this.To = toValue;
        }

        /// <summary>
        /// The default value is [0,0].
        /// </summary>
        public int From;
        public int To;

        public override string ToString()
        {
            return string.Format("[{0},{1}]", From, To);
        }
    }
}
