/*
 * Sequential-layout struct describing an encode request, so field order sets the native layout;
 * strings marshal as ANSI char pointers and flags as 4-byte BOOLs.
 */
using System;
using System.Runtime.InteropServices;

namespace VELRADEX
{
    public struct TdkEncodeParam
    {
        [MarshalAs(UnmanagedType.U4)]
        public   int cbSize;
        [MarshalAs(UnmanagedType.LPStr)]
        public  string Rcpts;
        [MarshalAs(UnmanagedType.U4)]
        public   int nRcpts;
        [MarshalAs(UnmanagedType.Bool)]
        public bool   bEncrypt;
        [MarshalAs(UnmanagedType.Bool)]
        public bool   bSign;
        [MarshalAs(UnmanagedType.Bool)]
        public bool   bCompress;
        [MarshalAs(UnmanagedType.Bool)]
        public bool   bEncryptDefKey;
        [MarshalAs(UnmanagedType.LPStr)]
        public  string lpSource; 
        [MarshalAs(UnmanagedType.U4)]
        public   int srcSize; 
        /// <summary>
        /// Only a function pointer reaches native code, so the delegate must stay referenced for as
        /// long as it can be called.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public  Callback lpfnEncodeCallback; 
        public IntPtr lpAppData; 
        public IntPtr Reserved; 
        public IntPtr lpRcpIds;
        [MarshalAs(UnmanagedType.U4)]
        public int bBinary;
    }

 }
