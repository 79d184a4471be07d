using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.Picker.DataModel
{
    /// <summary>
    /// Matches the Win32 FILETIME layout: a 64-bit value split into two 32-bit halves, with the low
    /// half first.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct _FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }

	/// <summary>
	/// Imported shell folder COM interface. The methods must stay in vtable order, because calls
	/// are bound by slot position, not by name.
	/// </summary>
	[Guid("000214E6-0000-0000-C000-000000000046"), 
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        ComImport]
    interface IShellFolder
    {
        /// <summary>
        /// With PreserveSig the HRESULT is returned instead of being thrown, so every caller has to
        /// check the result itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ParseDisplayName(IntPtr hwnd, IntPtr pbc,
            [MarshalAs(UnmanagedType.LPWStr)]string pszDisplayName, ref uint pchEaten, out IntPtr ppidl, ref NativeMethods.SFGAO pdwAttributes);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int EnumObjects(IntPtr hwnd, NativeMethods.SHCONTF grfFlags, out IntPtr enumIDList);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CreateViewObject(IntPtr hwndOwner, Guid riid, out IntPtr ppv);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetAttributesOf(UInt32 cidl,
            [MarshalAs(UnmanagedType.LPArray)]IntPtr[] apidl, ref NativeMethods.SFGAO rgfInOut);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetUIObjectOf(IntPtr hwndOwner, uint cidl,
            [MarshalAs(UnmanagedType.LPArray)]IntPtr[] apidl, ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);
        /// <summary>
        /// lpName points to a caller-supplied STRRET that receives the name.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetDisplayNameOf(IntPtr pidl, NativeMethods.SHGNO uFlags, IntPtr lpName);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetNameOf(IntPtr hwnd, IntPtr pidl,
            [MarshalAs(UnmanagedType.LPWStr)]string pszName, NativeMethods.SHGNO uFlags, out IntPtr ppidlOut);
    }

}
