using System;

    /// <summary>
    /// Managed exception class. Its thrown whenever an exception occur in any
    /// method in any class on the IDRSoftDLL managed component.
    /// </summary>
    internal class CIDRSPdfException : Exception
    {
        /// <summary>
        /// Holds the code passed to the constructor. The base message is left at its default, so
        /// callers must read ErrorCode to tell failures apart.
        /// </summary>
        private int m_errorCode;

        /// <summary>
        /// Constructor of the CIDRSPdfException class.
        /// </summary>
        /// <param name="iErrorCode">
        /// Error code.
        /// </param>
        public CIDRSPdfException(int iErrorCode)
        {
            ErrorCode = iErrorCode;
        }

        /// <summary>
        /// Error code.
        /// </summary>
        public int ErrorCode
        {
            get
            {
                return m_errorCode;
            }
            set
            {
                m_errorCode = value;
            }
        }
    }
