public static class Tools
{
    public static byte[] SumByteArray(byte[] array, int input)
    {
        try
        {
            // Reverses a copy, leaving the caller's array as it was, so BitConverter, on a
            // little-endian host, reads it as big-endian.
            array = (byte[])array.Clone();
            System.Array.Reverse(array);
            if (array.Length == 2)
            {
                int value = System.BitConverter.ToInt16(array, 0);
                value += input;
                // The cast wraps: bytes FF FF plus 1 become 00 00.
                array = System.BitConverter.GetBytes((short)value);
            }
            else
            {
                int value = System.BitConverter.ToInt32(array, 0);
                value += input;
                array = System.BitConverter.GetBytes(value);
            }
            System.Array.Reverse(array);
        }
        catch { }
        return array;
    }

    public static string ByteToString(byte[] bytes)
    {
        return System.BitConverter.ToString(bytes).Replace("-", " ");
    }
}
