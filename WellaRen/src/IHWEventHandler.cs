using System;
using System.Runtime.InteropServices;

namespace WellaRen
{
    /// <summary>
    /// The shell's AutoPlay handler interface (shobjidl.h), with the signatures App implements it
    /// with: the results are HRESULTs, the strings LPCWSTR.
    /// </summary>
    [ComImport, Guid("C1FB73D0-EC3A-4BA2-B512-8CDB9187B6D1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHWEventHandler
    {
        [PreserveSig]
        uint Initialize([MarshalAs(UnmanagedType.LPWStr)] String parameters);

        [PreserveSig]
        uint HandleEvent([MarshalAs(UnmanagedType.LPWStr)] String deviceID, [MarshalAs(UnmanagedType.LPWStr)] String altDeviceID, [MarshalAs(UnmanagedType.LPWStr)] String eventType);

        [PreserveSig]
        uint HandleEventWithContent([MarshalAs(UnmanagedType.LPWStr)] String deviceID, [MarshalAs(UnmanagedType.LPWStr)] String altDeviceID, [MarshalAs(UnmanagedType.LPWStr)] String eventType, [MarshalAs(UnmanagedType.LPWStr)] String contentTypeHandler, IntPtr dataObject);
    }
}
