/*
 * Two bounded LinkedList types keep the newest items at the front and a running sum, so Average is
 * one division. Items are summed through dynamic casts to uint or float, so T must convert to that
 * type at run time.
 */
using System.Collections.Generic;
using System.Linq;

public class FixedSizeStack<T> : LinkedList<T>
{
	private readonly int maxLength;
	private uint total;

	public FixedSizeStack(int limit)
	{
		maxLength = limit;
	}

	public void Push(T item)
	{
		AddFirst(item);
		total += (uint)(dynamic)item;
		if (Count > maxLength)
		{
			// After AddFirst the count is maxLength plus one, so index maxLength is the node
			// RemoveLast drops. With limit 3 holding 6,5,4, pushing 7 subtracts 4 from the sum.
			var last = this.ElementAt(maxLength);
			RemoveLast();
			total -= (uint)(dynamic)last;
		}
	}
	
	public float Average()
	{
		float num = 0;
		if (Count > 0)
			num = (float)total / (float)Count;
		return num;
	}
}

public class FixedSizeFloatStack<T> : LinkedList<T>
{
	private readonly int maxLength;
	private float total;

	public FixedSizeFloatStack(int limit)
	{
		maxLength = limit;
	}

	public void Push(T item)
	{
		AddFirst(item);
		total += (float)(dynamic)item;
		if (Count > maxLength)
		{
			var last = this.ElementAt(maxLength);
			RemoveLast();
			total -= (float)(dynamic)last;
		}
	}
	
	public float Average()
	{
		float num = 0;
		if (Count > 0)
			num = total / (float)Count;
		return num;
	}
}
