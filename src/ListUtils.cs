/*
 * List extensions that remove elements in place.
 */
using System.Collections.Generic;
using UnityEngine;


public static class ListUtils
{
    public static List<T> Splice<T>(this List<T> Source, int Start, int Size)
    {
        List<T> results = Source.GetRange(Start, Size);
        Source.RemoveRange(Start, Size);
        return results;
    }
    public static List<T> Pop<T>(this List<T> Source)
    {
        // Drops the first element and returns the same list, not the removed item; an empty list
        // throws.
        Source.RemoveRange(0, 1);
        return Source;
    }
}
