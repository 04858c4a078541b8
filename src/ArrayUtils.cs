/*
 * Array helpers that copy a slice into a new array or join several arrays in argument order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class ArrayUtils
{
  public static T[] SubArray<T>(this T[] data, int index, int length)
  {
    T[] result = new T[length];
    Array.Copy(data, index, result, 0, length);
    return result;
  }

  public static T[] ConcatArrays<T>(params T[][] list)
  {
    // Sized to the summed lengths, e.g. arrays of length 2 and 3 give 5.
    T[] result = new T[list.Sum<T[]>(a => a.Length)];
    int destinationIndex = 0;
    for (int index = 0; index < list.Length; ++index)
    {
      list[index].CopyTo(result, destinationIndex);
      destinationIndex += list[index].Length;
    }
    return result;
  }
}
