/*
 * LINQ helpers that take the last N items, the single last item, or a page of items from a
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroFen.Helpers
{
	public static class EnumerableExtensions
    {
		public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> source, int N)
		{
			// Counts the source before skipping, so the source is enumerated twice; an N larger
			// than the count returns the whole sequence.
			return source.Skip(Math.Max(0, source.Count() - N));
		}

		public static T TakeLast<T>(this IEnumerable<T> source)
		{
			// An empty source throws, because there is no index 0.
			return source.Skip(Math.Max(0, source.Count() - 1)).ToList()[0];
		}

		public static List<T> TakeSkip<T> (this IEnumerable<T> source, int take, int skip)
		{
			return source.Skip (skip).Take (take).ToList ();
		}
    }
}
