/*
 * Keeps a queue capped at MaximumCapacity by dropping the oldest item before each Enqueue, and
 * renders its contents as a brace-wrapped, comma-separated list.
 */
namespace BelroFen.Controls
{
	using System.Collections.Generic;

	public class CircularBuffer<T> : Queue<T>
	{
		int _max;
		public int MaximumCapacity
		{
			get
			{
				return _max;
			}
			set
			{
				_max = value;
			}
		}

		public CircularBuffer(int maximumCapacity)
			: base(maximumCapacity)
		{
			MaximumCapacity = maximumCapacity;
		}

		public void Enqueue(T item)
		{
			// With capacity 3 and three items held, adding a fourth dequeues the first and still
			// leaves three.
			if (Count >= MaximumCapacity)
			{
				this.Dequeue();
			}
			base.Enqueue(item);
		}

		public override string ToString()
		{
			string result = "{";
			foreach (var x in this)
			{
				result += x.ToString() + ",";
			}
			if (Count > 0)
			{
				// Trims the trailing comma, so an empty buffer prints {}.
				result = result.Substring(0, result.Length - 1);
			}
			result += "}";
			return result;
		}
	}
}
