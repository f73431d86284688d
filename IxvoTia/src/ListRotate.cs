/*
 * Rotates a list left in place: [a,b,c,d] rotated by 1 becomes [b,c,d,a].
 */
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia;

public static class ListRotate
{
	public static void rotate<T>(this List<T> list, int positions)
	{
		int count = list.Count;
		if (count == 0) return;

		// Wraps large counts, so 5 on four items rotates by 1.
		int actualPositions = positions % count;
		List<T> rotated = list
			.Skip(actualPositions)
			.Concat(list.Take(actualPositions))
			.ToList();

		list.Clear();
		list.AddRange(rotated);
	}
}
