/*
 * Delegate that native code can call through a WINAPI function pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace VELRADEX
{
	[UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate void Callback( [MarshalAs(UnmanagedType.I4)]int what, IntPtr ParamA, IntPtr ParamB, IntPtr AppData);
}
