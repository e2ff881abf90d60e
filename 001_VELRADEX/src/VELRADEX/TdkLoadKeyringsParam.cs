/*
 * Sequential-layout struct for loading keyrings: three ANSI strings, smart card and keyboard flags
 * as 4-byte BOOLs, a reader index, two default key IDs and a callback.
 */
using System;
using System.Runtime.InteropServices;

namespace VELRADEX
{
    public struct TdkLoadKeyringsParam
    {
        [MarshalAs(UnmanagedType.U4)]
        public int cbSize;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpszPubring;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpszSecring;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpszRandseed;

        [MarshalAs(UnmanagedType.Bool)]
        public bool bUseSmartCard;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bUseKeyboard;
        public int dwReaderComIndex;

        [MarshalAs(UnmanagedType.U4)]
        public uint dwDefaultKeyIdA;
        [MarshalAs(UnmanagedType.U4)]
        public uint dwDefaultKeyIdB;

        /// <summary>
        /// The delegate must stay referenced for as long as native code can still call this
        /// pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public Callback lpfnLoadKeyringsCallback;
        public IntPtr lpAppData; 
    }
}
