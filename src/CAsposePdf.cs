using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Text;
using System.Diagnostics;

internal class CAsposePdf: IDisposable
{
    unsafe byte *m_pbImageBuffer;
    uint m_uiImageDataLength;

	/// <summary>
	/// Destructor
	/// </summary>
    unsafe void Destroy()
    {
        if (m_pbImageBuffer != null)
        {
    		// The pointer is cleared after freeing so a later Close or Dispose does not free it
    		// again.
    		CRuntime.free(m_pbImageBuffer);
	    	m_pbImageBuffer = null;
		}
    }

	/// <summary>
	/// Release the memory buffer.
	/// </summary>
    unsafe void FreeMemoryBlock()
    {
        if (m_pbImageBuffer != null)
        {
    		CRuntime.free(m_pbImageBuffer);
	    	m_pbImageBuffer = null;
		}
    }

	/// <summary>
	/// returns length of stored ImageBuffer.
	/// </summary>
    public uint GetImageSize()
    {
        return this.m_uiImageDataLength;
    }

	/// <summary>
	/// returns stored ImageBuffer.
	/// </summary>
    unsafe public byte *GetImageBuffer()
    {
        return this.m_pbImageBuffer;
    }

	/// <summary>
	/// Close PDF file cache and release memory buffer
	/// </summary>
    unsafe public void Close()
    {
        if (m_pbImageBuffer != null)
        {
    		CRuntime.free(m_pbImageBuffer);
	    	m_pbImageBuffer = null;
		}
    }

    /// <summary>
    /// Method for BuildCommandLine. The Method generates the command line to be executed to
    /// run the process.
    /// </summary>
    /// <param name="strFilePath">
    /// Path to the PDF file.
    /// </param>
    /// <param name="uiPageIndex">
    /// page index, starting with 1 (one)
    /// </param>
    /// <param name="bKeepAnnotations">
    /// if set to <c>true</c> keep annotations; otherwise, <c>false</c>.
    /// </param>
    /// <param name="bPageCount">
    /// if set to <c>true</c> set command line switch so process (idrspdf215.exe)
    /// will returns number of pages in PDF file; otherwise, <c>false</c>.
    /// </param>
    /// <param name="strPassword">
    /// Password for PDF files that are encrypted; otheriwse, <c>Null</c>.
    /// </param>
    /// 
    /// <returns>
    /// The command line.
    /// </returns>
    unsafe static private string BuildCommandLine(string strFilePath, uint uiPageIndex, bool bKeepAnnotations, bool bPageCount, byte *strPassword)
    {
        //
        // Build command line text to IDRSoftPDF component
        //
        // The idrspdf215.exe component must be in the same folder of the C# assembly.
        //
        string mcmLine = Path.Combine(GetAssemblyFolder(), "idrspdf215.exe");

        //
        // Check if file exists
        if (!File.Exists(mcmLine))
        {
            // The helper executable must exist beside this assembly, or no command line is built.
            throw new CIDRSPdfException(-14);
        }
        else
        {
            mcmLine += " /s:\"";
            mcmLine += EscapeQuotedArgument(strFilePath);
            mcmLine += "\"";
        }
        
        if (bPageCount)
        { mcmLine += " /count"; }
        else 
        { 
            mcmLine += " /p:";
            mcmLine += uiPageIndex;
            mcmLine += " /a:";
            // bool.ToString writes True or False.
            mcmLine += bKeepAnnotations.ToString();
        }

        // A password whose first byte is zero adds no switch. The bytes are read as an ANSI string
        // up to the first zero byte.
        if (strPassword != null && (*strPassword) != 0) {
            mcmLine += " /password:\"";
            mcmLine += EscapeQuotedArgument(Marshal.PtrToStringAnsi(new IntPtr(strPassword)));
            mcmLine += "\"";
        }

        return mcmLine;
    }

    /// <summary>
    /// Renders one page of a PDF file into the image buffer.
    /// </summary>
    /// <param name="strFilePath">
    /// Path to the PDF file.
    /// </param>
    /// <param name="uiPageIndex">
    /// page index, starting with 1 (one)
    /// </param>
    /// <param name="bKeepAnnotations">
    /// if set to <c>true</c> keep annotations; otherwise, <c>false</c>.
    /// </param>
    /// <param name="strPassword">
    /// Password for PDF files that are encrypted; otherwise, <c>Null</c>.
    /// </param>
    /// <returns>
    /// The object holding the image buffer.
    /// </returns>
    unsafe static public CAsposePdf Open(string strFilePath, uint uiPageIndex, bool bKeepAnnotations, byte *strPassword)
    {
        byte[] abImage = RunCommandLine(BuildCommandLine(strFilePath, uiPageIndex, bKeepAnnotations, false, strPassword));
        CAsposePdf pdf = new CAsposePdf();
        pdf.m_pbImageBuffer = (byte *)CRuntime.malloc((uint)abImage.Length);
        Marshal.Copy(abImage, 0, new IntPtr(pdf.m_pbImageBuffer), abImage.Length);
        pdf.m_uiImageDataLength = (uint)abImage.Length;
        return pdf;
    }

    /// <summary>
    /// Counts the pages of a PDF file.
    /// </summary>
    /// <param name="strFilePath">
    /// Path to the PDF file.
    /// </param>
    /// <param name="strPassword">
    /// Password for PDF files that are encrypted; otherwise, <c>Null</c>.
    /// </param>
    /// <returns>
    /// The number of pages.
    /// </returns>
    unsafe static public uint GetPageCount(string strFilePath, byte *strPassword)
    {
        return uint.Parse(Encoding.ASCII.GetString(RunCommandLine(BuildCommandLine(strFilePath, 0, false, true, strPassword))));
    }

    /// <summary>
    /// Runs idrspdf215.exe with the arguments of a command line.
    /// </summary>
    /// <param name="strCommandLine">
    /// The command line that BuildCommandLine built.
    /// </param>
    /// <returns>
    /// The bytes the process wrote on its standard output.
    /// </returns>
    static private byte[] RunCommandLine(string strCommandLine)
    {
        string strProgram = Path.Combine(GetAssemblyFolder(), "idrspdf215.exe");
        ProcessStartInfo info = new ProcessStartInfo(strProgram, strCommandLine.Substring(strProgram.Length));
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        using (Process process = Process.Start(info))
        {
            MemoryStream output = new MemoryStream();
            process.StandardOutput.BaseStream.CopyTo(output);
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new CIDRSPdfException(process.ExitCode);
            }
            return output.ToArray();
        }
    }

    /// <summary>
    /// Escapes a value for use inside double quotes under the Windows command-line parsing rules. A
    /// null value comes back as null, so the caller writes an empty quoted argument.
    /// </summary>
    private static string EscapeQuotedArgument(string value)
    {
        if (value == null)
        {
            return value;
        }

        StringBuilder sb = new StringBuilder(value.Length);
        int backslashes = 0;
        foreach (char c in value)
        {
            if (c == '\\')
            {
                backslashes++;
                continue;
            }
            if (c == '"')
            {
                // Backslashes before a quote are doubled and one more escapes the quote, so a\"b
                // becomes a\\\"b.
                sb.Append('\\', backslashes * 2 + 1);
            }
            else
            {
                sb.Append('\\', backslashes);
            }
            sb.Append(c);
            backslashes = 0;
        }
        // Trailing backslashes are doubled so the closing quote the caller appends is not escaped,
        // so C:\dir\ becomes C:\dir\\.
        sb.Append('\\', backslashes * 2);
        return sb.ToString();
    }

    private static string GetAssemblyFolder()
    {
        return Path.GetDirectoryName(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Uri.LocalPath);
    }

    /// <summary>
    /// Method for ConvertStringToIdrsCWstr.
    /// The method converts a string to a format the IDRSoftPDF expects: two bytes (16 bits) UNICODE.
    /// </summary>
    /// <param name="strValue">
    /// The string value.
    /// </param>
    /// <param name="wstrBuffer">
    /// The buffer.
    /// </param>
    /// <param name="uiBufferSize">
    /// Size of the buffer.
    /// </param>
    unsafe static private char *ConvertStringToIdrsCWstr(string strValue, char *wstrBuffer, uint uiBufferSize)
    {
        IntPtr ptrWstr = Marshal.StringToHGlobalUni(strValue);
        CRuntime.wcsncpy_s(wstrBuffer, uiBufferSize, (char *)ptrWstr.ToPointer(), uint.MaxValue);
        // Only the temporary copy is freed; the returned pointer is the caller's buffer.
        Marshal.FreeHGlobal(ptrWstr);
		
        return wstrBuffer;
    }

    /// <summary>
    /// Constructor for the CAsposePdf class.
    /// </summary>
    unsafe private CAsposePdf()
    {
        m_pbImageBuffer = null;
        m_uiImageDataLength = 0;
    }

    protected virtual unsafe void Dispose(bool bDisposing) 
    {
        if (bDisposing)
        {
            if (m_pbImageBuffer != null)
            {
    		    CRuntime.free(m_pbImageBuffer);
	    	    m_pbImageBuffer = null;
		    }
        }
        else
        {
            // Both branches release the same buffer.
            FreeMemoryBlock();
        }
    }


    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
