/*
 * Copies arrays and lists, cloning elements through ICloneable when the first element supports it
 * and otherwise copying references. Null input returns null, and empty input returns an empty
 * copy.
 */
using System;
using System.Collections.Generic;

public static class CloneUtils
{
    public static T[] CloneArray<T>(T[] source)
    {
        if (source == null)
            return null;
        T[] clone = new T[source.Length];
        if (source.Length > 0)
        {
            // Only the first element decides: if it is cloneable, every element is cast to
            // ICloneable, so a later element that is null or not cloneable throws, while a null
            // first element selects the reference copy.
            if ((object)source[0] is System.ICloneable)
            {
                for (int i = 0; i < source.Length; i++)
                    clone[i] = (T)((System.ICloneable)(object)source[i]).Clone();
            }
            else
            {
                for (int i = 0; i < source.Length; i++)
                    clone[i] = source[i];
            }
        }
        return clone;
    }

    public static List<T> CloneList<T>(List<T> source)
    {
        if (source == null)
            return null;
        List<T> clone = new List<T>(source.Count);
        if (source.Count > 0)
        {
            if ((object)source[0] is System.ICloneable)
            {
                for (int i = 0; i < source.Count; i++)
                    clone.Add((T)((System.ICloneable)(object)source[i]).Clone());
            }
            else
            {
                for (int i = 0; i < source.Count; i++)
                    clone.Add(source[i]);
            }
        }
        clone.TrimExcess();
        return clone;
    }

}
