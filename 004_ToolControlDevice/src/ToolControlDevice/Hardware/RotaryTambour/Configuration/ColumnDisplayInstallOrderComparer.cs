/*
 * Sorts column displays by where their (StackAddress, ColumnAddress) pair sits in a fixed
 * sequence, so a list of columns can be put in that preset order. Each comparison looks up both
 * pairs and compares their positions.
 */
using System;
using System.Collections.Generic;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
	internal class ColumnDisplayInstallOrderComparer : IComparer<ColumnDisplay>
	{
		/// <summary>
		/// The position of a pair in this list is its sort key. Every pair appears once, so no two
		/// listed columns tie.
		/// </summary>
		private static readonly List<ValueTuple<int, int>> ColumnOrderList = new List<ValueTuple<int, int>> {
			new ValueTuple<int, int>(1, 1),
			new ValueTuple<int, int>(2, 1),
			new ValueTuple<int, int>(3, 1),
			new ValueTuple<int, int>(3, 2),
			new ValueTuple<int, int>(3, 3),
			new ValueTuple<int, int>(3, 4),
			new ValueTuple<int, int>(3, 5),
			new ValueTuple<int, int>(3, 6),
			new ValueTuple<int, int>(3, 7),
			new ValueTuple<int, int>(3, 8),
			new ValueTuple<int, int>(0, 14),
			new ValueTuple<int, int>(0, 3),
			new ValueTuple<int, int>(0, 15),
			new ValueTuple<int, int>(1, 2),
			new ValueTuple<int, int>(1, 3),
			new ValueTuple<int, int>(1, 4),
			new ValueTuple<int, int>(1, 5),
			new ValueTuple<int, int>(1, 6),
			new ValueTuple<int, int>(1, 7),
			new ValueTuple<int, int>(1, 8),
			new ValueTuple<int, int>(0, 10),
			new ValueTuple<int, int>(0, 1),
			new ValueTuple<int, int>(0, 11),
			new ValueTuple<int, int>(2, 2),
			new ValueTuple<int, int>(2, 3),
			new ValueTuple<int, int>(2, 4),
			new ValueTuple<int, int>(2, 5),
			new ValueTuple<int, int>(2, 6),
			new ValueTuple<int, int>(2, 7),
			new ValueTuple<int, int>(2, 8),
			new ValueTuple<int, int>(0, 12),
			new ValueTuple<int, int>(0, 2),
			new ValueTuple<int, int>(0, 13)
		};

		public int Compare(ColumnDisplay x, ColumnDisplay y)
		{
			var xColumn = new ValueTuple<int, int>(x.StackAddress, x.ColumnAddress);
			var yColumn = new ValueTuple<int, int>(y.StackAddress, y.ColumnAddress);
			// IndexOf returns -1 for a pair that is not listed. Such columns sort ahead of every
			// listed one, and two unlisted columns compare as equal.
			int xOrder = ColumnOrderList.IndexOf(xColumn);
			int yOrder = ColumnOrderList.IndexOf(yColumn);
			return xOrder.CompareTo(yOrder);
		}
	}
}
