/*
 * Computes a 32-bit non-cryptographic hash over raw bytes. The array overloads validate their
 * arguments and pin the array, the string overload pins the text and hashes its UTF-16 code units
 * as bytes, and all three end in the pointer overload, which mixes the data four bytes at a time,
 * folds in a one-to-three byte tail and finishes with shifts that spread the input bits over the
 * result.
 */
using System;

public static class HashHelper
{
    public static Int32 ComputeHash(Byte[] data)
    {
        if (data == null)
            throw new ArgumentNullException("data");

        return ComputeHash(data, 0, data.Length);
    }

    public static unsafe Int32 ComputeHash(Byte[] data, Int32 offset, Int32 len)
    {
        if (data == null)
            throw new ArgumentNullException("data");
        // An offset equal to data.Length is accepted together with len zero, and yields a hash of
        // 0.
        if (offset < 0 || offset > data.Length)
            throw new ArgumentException("Invalid offset.", "offset");
        if (len < 0 || len > data.Length)
            throw new ArgumentException("Invalid length.", "len");
        if (len > data.Length - offset)
            throw new ArgumentException("Invalid offset/length combination.", "offset/len");

        fixed (Byte* bytesPtr = data)
            return ComputeHash(bytesPtr + offset, len);
    }

    public static unsafe Int32 ComputeHash(String text)
    {
        if (text == null)
            throw new ArgumentNullException("text");

        // Each character adds two bytes, so a 5-character string hashes 10 bytes.
        fixed (Char* charsPtr = text)
            return ComputeHash((byte*)charsPtr, text.Length * sizeof (char));
    }

    public static unsafe Int32 ComputeHash(Byte* data, Int32 len)
    {
        // Empty input and a null pointer both give 0.
        if (len <= 0 || data == (Byte*) 0)
            return 0;

        unchecked
        {
            // The hash is seeded with the byte length, and all arithmetic wraps modulo 2^32 inside
            // unchecked.
            UInt32 hash = (UInt32) len;
            UInt32 tmp;

            // Splits the length into whole 4-byte blocks and a tail; for 7 bytes, one block is
            // mixed in the loop and case 3 handles the rest.
            int rem = len & 3;
            len >>= 2;

            while (len > 0)
            {
                // Each block is read as two 16-bit halves: the first is added, the second is
                // shifted and combined with the hash.
                hash += *(UInt16*) data;
                tmp = ((UInt32) (*(UInt16*) (data + 2)) << 11) ^ hash;
                hash = (hash << 16) ^ tmp;
                data += 4;
                hash += hash >> 11;
                len--;
            }

            switch (rem)
            {
                case 3:
                    hash += *(UInt16*) data;
                    hash ^= hash << 16;
                    hash ^= (UInt32) (*(data + 2)) << 18;
                    hash += hash >> 11;
                    break;
                case 2:
                    hash += *(UInt16*) data;
                    hash ^= hash << 11;
                    hash += hash >> 17;
                    break;
                case 1:
                    hash += *data;
                    hash ^= hash << 10;
                    hash += hash >> 1;
                    break;
            }

            // Final mixing so that the last bytes also reach the high bits.
            hash ^= hash << 3;
            hash += hash >> 5;
            hash ^= hash << 4;
            hash += hash >> 17;
            hash ^= hash << 25;
            hash += hash >> 6;

            return (Int32) hash;
        }
    }
}
