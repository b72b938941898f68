/*
 * Returns text for integer ids by reading records from an embedded resource stream, decrypting
 * them, decompressing some of them, and caching the result. The first call opens the stream and
 * sets up shared static state that later calls reuse: the key bytes or per-record key setting, the
 * seed kept in indexChecksum, the assembly's public key token and a running pos value. The whole
 * lookup runs under a lock on the cache. BufferDecryptor.Decrypt reverses a keyed byte stream, and
 * Decompress expands a back-reference format. Once the cache holds 154 entries, the reader and key
 * material are released.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.IO;
using System.Text;

internal static class ResourceStrings
{
    static BinaryReader reader;
    static byte[] passwordBytes;
    static short bloc;
    static int pos;
    static byte[] blocCheck;
    static int indexChecksum;
    /// <summary>
    /// The capacity matches the count at which LookupString closes the reader; cached ids are never
    /// removed.
    /// </summary>
    static readonly Dictionary<int, string> stringCache = new Dictionary<int, string>(154);

    /// <summary>
    /// NoInlining keeps this method as its own stack frame, so frame 1 in the stack inspection
    /// below is the caller.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string LookupString(int index)
    {
        string result;
        lock (stringCache)
        {
            int seed;
            int offset;
            byte[] key;
            int header;
            // Loops only to follow redirect records; each pass either returns a cached string,
            // breaks on a normal header, or switches to another id.
            for (;;)
            {
                if (stringCache.TryGetValue(index, out result))
                    return result;

                // Setup runs on first use, and again after the reader has been closed at 154
                // cached entries.
                if (reader == null)
                {
                    Assembly assy = Assembly.GetExecutingAssembly();
                    pos = 1610370;
                    Stream txtStream = assy.GetManifestResourceStream("\u2008\u2009\u2002\u2005\u2005\u2009\u2005\u200A\u2000\u2004\u2008\u2008");
                    int frameIndex = 1;
                    // Frame 1, the caller, is inspected, and pos is adjusted depending on whether
                    // the frame, its method and its declaring type exist.
                    StackTrace stackTrace = new StackTrace();
                    pos ^= 6470 | frameIndex;
                    StackFrame stackFrame = stackTrace.GetFrame(frameIndex);
                    frameIndex--;
                    MethodBase methodbase = stackFrame == null ? null : stackFrame.GetMethod();
                    pos ^= frameIndex + 128;
                    Type declaringType = methodbase == null ? null : methodbase.DeclaringType;
                    if (stackFrame == null)
                        pos ^= 219315;

                    bool suspicious = declaringType == typeof(RuntimeMethodHandle);
                    pos ^= 160;
                    if (!suspicious)
                    {
                        suspicious = declaringType == null;
                        if (suspicious)
                            pos ^= 219283;
                    }
                    if (suspicious == (stackTrace != null))
                        pos ^= 32;
                    pos ^= 6502 | (frameIndex + 1);

                    reader = new BinaryReader(txtStream);
                    // The first Int16 is a masked key length. Nonzero means one shared key
                    // follows; zero means a per-record key-length setting is read into bloc
                    // instead.
                    short numPasswordBytes = (short)(reader.ReadInt16() ^ 4229);
                    if (numPasswordBytes == 0)
                    {
                        bloc = (short)(reader.ReadInt16() ^ -22066);
                    }
                    else
                    {
                        passwordBytes = reader.ReadBytes(numPasswordBytes);
                    }

                    AssemblyName name = assy.GetName();
                    // An empty public key token is turned into null, so later code only tests for
                    // null.
                    blocCheck = name.GetPublicKeyToken();
                    if (blocCheck != null && blocCheck.Length == 0)
                        blocCheck = null;

                    seed = -327037933 ^ -480471843;
                    indexChecksum = seed;
                    pos = (pos & 268435314) ^ 6788;
                }
                else
                {
                    seed = indexChecksum;
                }

                // Each record's stream position comes from the id masked with a constant and the
                // seed; the reader seeks there on every lookup.
                offset = index ^ 1923586893 ^ seed;
                reader.BaseStream.Position = offset;

                if (passwordBytes != null)
                {
                    key = passwordBytes;
                }
                else
                {
                    // A bloc of -1 means each record carries its own masked key length; otherwise
                    // bloc is the fixed length, and a length of 0 means no key.
                    short keyLength = bloc == -1 ? (short)(reader.ReadInt16() ^ -12810 ^ offset) : bloc;
                    if (keyLength == 0)
                    {
                        key = null;
                    }
                    else
                    {
                        key = reader.ReadBytes(keyLength);
                        for (int i = 0; i != key.Length; i++)
                            key[i] ^= (byte)(indexChecksum >> ((i & 3) << 3));
                    }
                }

                // A header of -2 marks a redirect: four following bytes give another id, and the
                // loop retries with it.
                header = reader.ReadInt32() ^ offset ^ 59538048 ^ seed;
                if (header != -2)
                    break;

                byte[] redirect = reader.ReadBytes(4);
                index = 59538048 ^ seed;
                // The redirect id takes its bytes in the order 1, 3, 0, 2 from most to least
                // significant, then XORs the result with the negated mask.
                index = (redirect[2] | (redirect[3] << 16) | (redirect[0] << 8) | (redirect[1] << 24)) ^ -index;
            }

            // The top three header bits are flags (single-byte chars, compressed, not cached); the
            // low 29 bits are the payload length.
            bool singleByte = (header & int.MinValue) != 0;
            bool compressed = (header & 0x40000000) != 0;
            bool uncached = (header & 0x20000000) != 0;
            header &= 0x1FFFFFFF;

            byte[] buff = BufferDecryptor.Decrypt(key, reader.ReadBytes(header));
            // Depending on whether a token exists and on the value pos has reached, each byte is
            // also XORed with a token byte (cycling through 8) rotated left by 3 bits.
            if ((blocCheck != null) != (pos != 1607814))
            {
                for (int k = 0; k < header; k++)
                {
                    byte b = blocCheck[k & 7];
                    b = unchecked((byte)((b << 3) | (b >> 5)));
                    buff[k] = (byte)(buff[k] ^ b);
                }
            }

            int check = pos - 12;
            byte[] array;
            int length;
            if (!compressed)
            {
                array = buff;
                length = header;
            }
            else
            {
                // A compressed payload starts with a 4-byte output length, stored with bytes 1, 0,
                // 3, 2 from most significant; the data begins at offset 4.
                length = buff[2] | (buff[0] << 16) | (buff[3] << 8) | (buff[1] << 24);
                array = new byte[length];
                Decompress(buff, 4, array);
            }

            // Single-byte text widens each byte to a char; otherwise the bytes are read as UTF-16
            // little-endian.
            if (singleByte && check == 1607802)
            {
                char[] c = new char[length];
                for (int j = 0; j < length; j++)
                    c[j] = (char)array[j];
                result = new string(c);
            }
            else
            {
                result = Encoding.Unicode.GetString(array, 0, array.Length);
            }

            check += (127 + (check & 3)) << 5;
            // If pos did not follow the expected sequence, the text is replaced by a hex number
            // built from the id and the header.
            if (check != 1611930)
            {
                result = (((index + header) ^ 936568) ^ (check & 1293)).ToString("X");
            }

            // Uncached records are decoded again on every call. Cached ones are interned and
            // stored under the final id, so a redirected lookup is stored under the target id, not
            // the one requested.
            if (!uncached)
            {
                result = String.Intern(result);
                stringCache.Add(index, result);
                // At exactly 154 entries the stream and keys are dropped; a later miss reopens
                // them through the setup branch.
                if (stringCache.Count == 154)
                {
                    reader.Close();
                    reader = null;
                    blocCheck = null;
                    passwordBytes = null;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Each flag byte governs the next eight items, lowest bit first: a clear bit copies one
    /// literal byte, and a set bit reads a two-byte back-reference.
    /// </summary>
    private static void Decompress(byte[] source, int sourceIndex, byte[] target)
    {
        int targetIndex = 0;
        int flags = 0;
        int mask = 128;
        int length = target.Length;
        while (targetIndex < length)
        {
            if ((mask <<= 1) == 256)
            {
                mask = 1;
                flags = source[sourceIndex++];
            }

            if ((flags & mask) != 0)
            {
                // Count is the top six bits of the first byte plus 3, giving 3 to 66; distance is
                // the low 10 bits of the pair. For example, bytes 0x0C, 0x05 give count 6 and
                // distance 5.
                int count = (source[sourceIndex] >> 2) + 3;
                int distance = ((source[sourceIndex] << 8) | source[sourceIndex + 1]) & 1023;
                sourceIndex += 2;
                int copyIndex = targetIndex - distance;
                // A reference that points before the start of the output stops decoding, and the
                // rest of target stays zero.
                if (copyIndex < 0)
                    return;
                while (--count >= 0 && targetIndex < length)
                    target[targetIndex++] = target[copyIndex++];
            }
            else
            {
                target[targetIndex++] = source[sourceIndex++];
            }
        }
    }
}
/// <summary>
/// Reverses a keyed stream transform in place, using key bytes 0 to 2, the buffer length and each
/// previous input byte, so the key needs at least three bytes.
/// </summary>
internal static class BufferDecryptor
{
    public static byte[] Decrypt(byte[] passwordBytes, byte[] buffCompressed)
    {
        byte z = passwordBytes[1];

        int length = buffCompressed.Length;
        byte x = unchecked((byte)((length + 11) ^ (z + 7)));

        // Each linear congruential step (multiplier 214013, increment 2531011) supplies two key
        // bytes from bits 16 to 31, low byte first.
        uint y = unchecked((uint)((passwordBytes[0] | passwordBytes[2] << 8) + (x << 3)));
        ushort au = 0;

        for (int index = 0; index < length; ++index)
        {
            if ((index & 1) == 0)
            {
                y = unchecked(y * 214013 + 2531011);
                au = unchecked((ushort)(y >> 16));
            }

            byte and = unchecked((byte)au);
            au = unchecked((ushort)(au >> 8));

            byte temp = buffCompressed[index];
            // Addition binds tighter than XOR, so the middle term is x + 3.
            buffCompressed[index] = unchecked((byte)(temp ^ z ^ x + 3 ^ and));
            // x holds the previous encrypted byte, so each output depends on the byte before it in
            // the input.
            x = temp;
        }

        return buffCompressed;
    }
}
