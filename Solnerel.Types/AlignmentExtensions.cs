/*
 * Sorts a nine-way Alignment value by its row (top, middle, bottom) or by its column (left,
 * center, right). Each extension method is a switch that returns true for the three members of
 * that row or column and false for anything else. So a value outside those nine, such as an
 * undefined cast, answers false to all six queries.
 */
namespace Solnerel.Types
{
	public static class AlignmentExtensions
	{
		public static bool IsTop(this Alignment alignment)
		{
			switch (alignment)
			{
				case Alignment.TopLeft:
				case Alignment.TopRight:
				case Alignment.TopCenter:
					return true;
				default:
					return false;
			}
		}

		public static bool IsMiddle(this Alignment alignment)
		{
			switch (alignment)
			{
				case Alignment.MiddleLeft:
				case Alignment.MiddleRight:
				case Alignment.MiddleCenter:
					return true;
				default:
					return false;
			}
		}

		public static bool IsBottom(this Alignment alignment)
		{
			switch (alignment)
			{
				case Alignment.BottomLeft:
				case Alignment.BottomRight:
				case Alignment.BottomCenter:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Columns are tested separately from rows, so IsLeft(MiddleLeft) and IsMiddle(MiddleLeft)
		/// are both true; pairing one row test with one column test pins down a single member.
		/// </summary>
		public static bool IsLeft(this Alignment alignment)
		{
			switch (alignment)
			{
				case Alignment.TopLeft:
				case Alignment.MiddleLeft:
				case Alignment.BottomLeft:
					return true;
				default:
					return false;
			}
		}

		public static bool IsCenter(this Alignment alignment)
		{
			switch (alignment)
			{
				case Alignment.TopCenter:
				case Alignment.MiddleCenter:
				case Alignment.BottomCenter:
					return true;
				default:
					return false;
			}
		}

		public static bool IsRight(this Alignment alignment)
		{
			switch (alignment)
			{
				case Alignment.TopRight:
				case Alignment.MiddleRight:
				case Alignment.BottomRight:
					return true;
				default:
					return false;
			}
		}
	}
}
