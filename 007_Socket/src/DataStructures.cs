/*
 * Provides a growable int list plus plain data holders: a tree-like node with weight, mark flag
 * and two links, a head/tail node pair, and a start/end interval.
 */
using System;

internal class IntList
{
	private int[] items;
	private int count;
	public int Count
	{
		get
		{
			return this.count;
		}
	}
	public int this[int index]
	{
		get
		{
			return this.items[index];
		}
	}
	public IntList()
	{
		this.items = new int[16];
	}
	/// <summary>
	/// Appends the value and returns the index it landed at; when full, capacity doubles, e.g. the
	/// 17th add copies 16 items into a 32-slot array.
	/// </summary>
	public int Add(int value)
	{
		if (this.count == this.items.Length)
		{
			int[] larger = new int[this.count * 2];
			System.Array.Copy(this.items, 0, larger, 0, this.count);
			this.items = larger;
		}
		this.items[this.count] = value;
		int result = this.count;
		this.count++;
		return result;
	}
	public int[] ToArray()
	{
		int[] copy = new int[this.count];
		System.Array.Copy(this.items, 0, copy, 0, this.count);
		return copy;
	}
}
internal sealed class Node
{
	internal bool IsMarked;
	internal ushort Weight;
	internal Node Left;
	internal Node Right;
}
internal sealed class NodePair
{
	internal Node Head;
	internal Node Tail;
}
internal struct Interval
{
	public int Start;
	public int End;
}
