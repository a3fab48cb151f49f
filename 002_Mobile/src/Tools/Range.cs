/*
 * A location and length pair with value equality and matching == and != operators.
 */
namespace Mobile.Tools
{
    public struct Range
    {
        public static Range Create(int location, int length)
        {
            return new Range(location, length);
        }

        public static Range Empty()
        {
            // Zero location and zero length, which also equals default(Range).
            return new Range(0, 0);
        }

        public int Location { get; set; }
        public int Length { get; set; }

        public Range(int location, int length) : this()
        {
            Location = location;
            Length = length;
        }

        /// <summary>
        /// Two ranges are equal only when both Location and Length match.
        /// </summary>
        public bool Equals(Range that)
        {
            return ((this.Location == that.Location) && (this.Length == that.Length));
        }

        public override bool Equals(System.Object obj)
         {
             // If parameter is null return false.
             if (obj == null || !(obj is Range))
             {
                 return false;
             }
         
             // Return true if the fields match.
             return Equals((Range)obj);
         }
         
        public override int GetHashCode()
        {
            // Equal ranges always hash the same, but swapped values such as (1,2) and (2,1) also
            // share a hash.
            return this.Location ^ this.Length;
        }

        public static bool operator == (Range lhs, Range rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator != (Range lhs, Range rhs)
        {
            return !lhs.Equals(rhs);
        }
    }
}
