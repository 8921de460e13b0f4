/*
 * Adds extension helpers for lists and arrays: reading the last element and swapping two elements
 * in place.
 */
using System.Collections.Generic;

namespace Utils
{
	public static class DCollection
	{
		public static T Last<T>(this List<T> list)
		{
			List<T> internalList = list;
			int index = internalList.Count - 1;
			// An empty list gives index -1, so the indexer throws ArgumentOutOfRangeException.
			return internalList[index];
		}

		public static void Swap<T>(this T[] array, int index1, int index2)
		{
			T temp = array[index1];
			array[index1] = array[index2];
			array[index2] = temp;
		}

		public static void Swap<T>(this List<T> list, int index1, int index2)
		{
			T temp = list[index1];
			list[index1] = list[index2];
			list[index2] = temp;
		}
	}
}
