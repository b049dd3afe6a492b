/*
 * Generic enum helpers: GetValues returns every value of T, and Str2Enum parses a name, throwing
 * when no member matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;


public class Enums
{
    public static IEnumerable<T> GetValues<T>()
    {
        return (T[])Enum.GetValues(typeof(T));
    }

    public static T Str2Enum<T>( string str )
    {
        T result = (T)Enum.Parse(typeof(T), str);
        return result;
    }
}
