using System.Runtime.InteropServices;

/// <summary>
/// The C runtime functions that the component calls.
/// </summary>
internal static class CRuntime
{
    /// <summary>
    /// Allocates a memory block.
    /// </summary>
    /// <param name="uiSize">
    /// Size of the block in bytes.
    /// </param>
    /// <returns>
    /// The block, to be released with free.
    /// </returns>
    unsafe public static void *malloc(uint uiSize)
    {
        return NativeMemory.Alloc(uiSize);
    }

    /// <summary>
    /// Releases a memory block that malloc gave.
    /// </summary>
    /// <param name="pBlock">
    /// The block.
    /// </param>
    unsafe public static void free(void *pBlock)
    {
        NativeMemory.Free(pBlock);
    }

    /// <summary>
    /// Copies src up to its zero or count characters, no more than fit in dest with the closing
    /// zero, which is always written. A count of uint.MaxValue truncates to fit.
    /// </summary>
    /// <param name="dest">
    /// The destination buffer.
    /// </param>
    /// <param name="destSize">
    /// Size of the destination buffer in characters.
    /// </param>
    /// <param name="src">
    /// The zero-terminated source.
    /// </param>
    /// <param name="count">
    /// Most characters to copy.
    /// </param>
    /// <returns>
    /// 0.
    /// </returns>
    unsafe public static int wcsncpy_s(char *dest, uint destSize, char *src, uint count)
    {
        uint i = 0;
        while (i < count && i + 1 < destSize && src[i] != '\0')
        {
            dest[i] = src[i];
            i++;
        }
        dest[i] = '\0';
        return 0;
    }
}
