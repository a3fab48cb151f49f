/*
 * Value type that addresses a row within a section of a table, with equality and hashing on both
 * numbers.
 */
namespace Mobile.Core.Tools {

	/// <summary>
	/// Negative index means end of the table view.
	/// Like in IndexPath.Zero indicate last Section/Row instead of first
	/// </summary>
	public struct IndexPath
	{
		public static readonly IndexPath Zero = IndexPath.Create(0, 0);
		/// <summary>
		/// Both parts are int.MaxValue, so this path equals only another path built from those same
		/// values.
		/// </summary>
		public static readonly IndexPath Infinity = IndexPath.Create(int.MaxValue, int.MaxValue);

		public static IndexPath CreateFlat(int row) {
			return new IndexPath(0, row);
		}

		public static IndexPath Create(int section, int row) {
			return new IndexPath(section, row);
		}
		
		/// <summary>
		/// Chaining to this() lets the constructor assign a struct's auto-properties under older C#
		/// rules.
		/// </summary>
		public IndexPath(int section, int row) : this()
		{
			Section = section;
			Row = row;
		}
		
		public int Section   {get; private set;}
		public int Row       {get; private set;}

		public bool Equals(IndexPath that)
		{
			return this.Section == that.Section &&
				this.Row == that.Row;
		}
		
		public override bool Equals(object obj) {
			if (obj == null || !(obj is IndexPath)) {
				return false;
			}
			return Equals((IndexPath)obj);
		}
		
		public override int GetHashCode()
		{
			// XOR makes swapped pairs collide, e.g. (1,2) and (2,1) both hash to 3, and any pair
			// with equal parts hashes to 0.
			return this.Section ^ this.Row;
		}
		
		public static bool operator ==(IndexPath lhs, IndexPath rhs)
		{
			return lhs.Equals(rhs);
		}
		
		public static bool operator !=(IndexPath lhs, IndexPath rhs)
		{
			return !lhs.Equals(rhs);
		}
	}
}
