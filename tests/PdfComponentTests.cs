/*
 * xUnit tests drive CAsposePdf against two-pages.pdf and encrypted.pdf, copied beside the test
 * binaries. They cover page counts, PNG output, password errors, unusual paths, buffer release,
 * and the error code when idrspdf215.exe is absent. Count and Render pin the password as
 * zero-terminated UTF-8 bytes. A wrong or empty password is expected to raise error code 1.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

public unsafe class PdfComponentTests
{
    static readonly string Plain = Path.Combine(AppContext.BaseDirectory, "two-pages.pdf");
    static readonly string Encrypted = Path.Combine(AppContext.BaseDirectory, "encrypted.pdf");

    static uint Count(string file, string password)
    {
        // The pointer is valid only inside the fixed block, so the call must stay within it.
        fixed (byte *strPassword = Encoding.UTF8.GetBytes(password + "\0"))
        {
            return CAsposePdf.GetPageCount(file, strPassword);
        }
    }

    static byte[] Render(string file, uint page, bool keep, string password)
    {
        fixed (byte *strPassword = Encoding.UTF8.GetBytes(password + "\0"))
        {
            using (CAsposePdf pdf = CAsposePdf.Open(file, page, keep, strPassword))
            {
                // ToArray copies the bytes out before the using block disposes pdf, so the
                // returned array outlives the object's buffer.
                return new ReadOnlySpan<byte>(pdf.GetImageBuffer(), (int)pdf.GetImageSize()).ToArray();
            }
        }
    }

    [Fact]
    public void CountsPagesWithAndWithoutPassword()
    {
        Assert.Equal(2u, Count(Plain, ""));
        Assert.Equal(2u, Count(Encrypted, "secret"));
    }

    [Fact]
    public void RendersOnePageAsPng()
    {
        byte[] abKept = Render(Plain, 1, true, "");
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, abKept[..4]);
        // The keep flag must change the output: page 1 rendered with false must differ from page 1
        // rendered with true.
        Assert.NotEqual(abKept, Render(Plain, 1, false, ""));
        byte[] abPage2 = Render(Plain, 2, true, "");
        Assert.NotEqual(abKept, abPage2);
        // Expects encrypted.pdf to hold the same pages as two-pages.pdf once the right password is
        // given.
        Assert.Equal(abPage2, Render(Encrypted, 2, true, "secret"));
    }

    [Fact]
    public void WrongOrMissingPasswordThrowsHelperCode()
    {
        Assert.Equal(1, Assert.Throws<CIDRSPdfException>(() => Count(Encrypted, "wrong")).ErrorCode);
        Assert.Equal(1, Assert.Throws<CIDRSPdfException>(() => Render(Encrypted, 1, true, "")).ErrorCode);
    }

    [Fact]
    public void PathWithSpacesQuoteAndTrailingBackslashReachesHelper()
    {
        string strDir = Directory.CreateTempSubdirectory().FullName;
        // The file name mixes a space, a double quote, an inner backslash and a trailing
        // backslash, yet the count must still come out as 2.
        string strPath = Path.Combine(strDir, "a \"b\\ c\\");
        File.Copy(Plain, strPath);
        Assert.Equal(2u, Count(strPath, ""));
        Directory.Delete(strDir, true);
    }

    [Fact]
    public void CloseThenDisposeReleasesBufferOnce()
    {
        // A one-byte zeroed array is an empty zero-terminated password.
        fixed (byte *strPassword = new byte[1])
        {
            CAsposePdf pdf = CAsposePdf.Open(Plain, 1, true, strPassword);
            pdf.Close();
            // Close leaves the buffer null, and a later Dispose must keep it null rather than
            // releasing it a second time.
            Assert.True(pdf.GetImageBuffer() == null);
            pdf.Dispose();
            Assert.True(pdf.GetImageBuffer() == null);
        }
    }
}

/// <summary>
/// DisableParallelization keeps tests in other collections from running while the helper file is
/// renamed away.
/// </summary>
[CollectionDefinition("Helper gone", DisableParallelization = true)]
public class HelperGoneCollection
{
}

[Collection("Helper gone")]
public unsafe class HelperGoneTests
{
    [Fact]
    public void MissingHelperThrowsMinus14()
    {
        string strHelper = Path.Combine(AppContext.BaseDirectory, "idrspdf215.exe");
        // The finally block restores the name even when an assertion fails, so later tests still
        // find the executable.
        File.Move(strHelper, strHelper + ".gone");
        try
        {
            CIDRSPdfException e = Assert.Throws<CIDRSPdfException>(() => CAsposePdf.GetPageCount(Path.Combine(AppContext.BaseDirectory, "two-pages.pdf"), null));
            Assert.Equal(-14, e.ErrorCode);
        }
        finally
        {
            File.Move(strHelper + ".gone", strHelper);
        }
    }
}
