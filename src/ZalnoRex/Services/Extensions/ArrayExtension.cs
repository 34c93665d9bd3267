/*
 * Adds a byte-array extension that copies a slice into a new array of the requested length.
 */
using System;

namespace ZalnoRex.Services.Extensions
{
    public static class ArrayExtension
    {
        public static byte[] SubArray(this byte[] source, int from, int length)
        {
            byte[] destination = new byte[length];
            // Array.Copy throws if from plus length runs past the end of source.
            Array.Copy(source, from, destination, 0, length);

            return destination;
        }
    }
}
