/*
 * Adds even gaps around and between grid cells, splitting each column gap between its two
 * neighbours; only the first row gets top spacing.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Graphics;

namespace Miretra.Android.Driver.Activities
{
	public class GridSpacingItemDecoration : RecyclerView.ItemDecoration
	{
		private readonly int _spanCount;
		private readonly int _spacing;

		public GridSpacingItemDecoration (int spanCount, int spacing)
		{
			_spanCount = spanCount;
			_spacing = spacing;
		}

		public override void GetItemOffsets (Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
		{
			int position = parent.GetChildAdapterPosition (view);
			int column = position % _spanCount;

			// With 2 columns and spacing 30, column 0 gets left 30 and right 15, and column 1 gets
			// left 15 and right 30.
			outRect.Left = _spacing - column * _spacing / _spanCount;
			outRect.Right = (column + 1) * _spacing / _spanCount;

			if (position < _spanCount)
			{
				outRect.Top = _spacing;
			}

			outRect.Bottom = _spacing;
		}
	}
}
