/*
 * Prints the page count of the PDF named by the first argument, then writes the image of the page
 * named by the second to the third; a CIDRSPdfException prints its code and exits with 1.
 */
using System;
using System.IO;
using System.Text;

// Usage: FILE.pdf PAGE OUT.png [PASSWORD]
unsafe
{
    try
    {
        // The password is passed as pinned, zero-terminated UTF-8 bytes, and is only the zero when
        // none is given.
        fixed (byte *strPassword = Encoding.UTF8.GetBytes((args.Length > 3 ? args[3] : "") + "\0"))
        {
            Console.WriteLine("Pages: " + CAsposePdf.GetPageCount(args[0], strPassword));
            using (CAsposePdf pdf = CAsposePdf.Open(args[0], uint.Parse(args[1]), true, strPassword))
            {
                File.WriteAllBytes(args[2], new ReadOnlySpan<byte>(pdf.GetImageBuffer(), (int)pdf.GetImageSize()));
                Console.WriteLine("Image: " + pdf.GetImageSize() + " bytes");
            }
        }
    }
    catch (CIDRSPdfException e)
    {
        Console.WriteLine("Error " + e.ErrorCode);
        return 1;
    }
}
return 0;
