/*
 * Treats an exception as disk-full when its HResult equals either of two fixed codes.
 */
using System;

namespace ChromeleonDownloader
{
    public class ExceptionUtils
    {

        public static bool IsDiskFull(System.Exception ex)
        {
            // https://stackoverflow.com/questions/4034608/detect-that-hard-drive-is-full
            // HResult: 0x80070027
            return
                ex.HResult == unchecked((int)0x80070027) ||
                ex.HResult == unchecked((int)0x80070070)
            ;
        }
    }
}
