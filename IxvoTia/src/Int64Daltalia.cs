/*
 * Maps a seed to a repeatable long from lowerBound up to below upperBound.
 */
using System;

namespace IxvoTia;

public static class Int64Daltalia
{
    public static long random(long lowerBound, long upperBound, long seed)
    {
	    return lowerBound + Math.Abs(seed * 6364136223846793005 + 1) % (upperBound - lowerBound);
    }
}
