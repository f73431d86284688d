/*
 * Adds isWholeNumber to decimal: true when truncation leaves the value unchanged.
 */
using Acheron;
using System;

namespace IxvoTia;

public static class DecimalAppStoreObserver
{
    extension(decimal value)
    {
        public bool isWholeNumber => value == Math.Truncate(value);
    }
}
