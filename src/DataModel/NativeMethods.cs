/*
 * Declares the COM interfaces, structures and shell32, shlwapi, comctl32 and user32 entry points
 * used to browse shell folders, read shortcuts and fetch icons. Shell folder and enumerator
 * methods keep PreserveSig and return HRESULTs as int, while IShellLinkW methods turn failures
 * into exceptions. Item ID lists, interface pointers and icon handles come back as IntPtr, so
 * callers own and release them. NativeMethods also holds the flag values these calls take.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Ellemex.Framework.Picker.DataModel
{
    /// <summary>
    /// Two 32-bit halves of a 64-bit file time; Pack = 4 keeps it 8 bytes on 4-byte alignment,
    /// matching its place inside _WIN32_FIND_DATAW.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct _FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }

	/// <summary>
	/// Slots are called by vtable position, so the declaration order must match the native
	/// interface; PreserveSig makes each method return its HRESULT instead of throwing.
	/// </summary>
	[Guid("000214E6-0000-0000-C000-000000000046"), 
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        ComImport]
    interface IShellFolder
    {
        /// <summary>
        /// On success ppidl receives a new item ID list that the caller must free; pdwAttributes is
        /// in and out, naming the attributes to query.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ParseDisplayName(IntPtr hwnd, IntPtr pbc,
            [MarshalAs(UnmanagedType.LPWStr)]string pszDisplayName, ref uint pchEaten, out IntPtr ppidl, ref NativeMethods.SFGAO pdwAttributes);
        /// <summary>
        /// enumIDList is a raw IEnumIDList pointer; the caller wraps and releases it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int EnumObjects(IntPtr hwnd, NativeMethods.SHCONTF grfFlags, out IntPtr enumIDList);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetAttributesOf(UInt32 cidl,
            [MarshalAs(UnmanagedType.LPArray)]IntPtr[] apidl, ref NativeMethods.SFGAO rgfInOut);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetUIObjectOf(IntPtr hwndOwner, uint cidl,
            [MarshalAs(UnmanagedType.LPArray)]IntPtr[] apidl, ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);
        /// <summary>
        /// lpName points to caller-allocated STRRET memory, which StrRetToBuf turns into text.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetDisplayNameOf(IntPtr pidl, NativeMethods.SHGNO uFlags, IntPtr lpName);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetNameOf(IntPtr hwnd, IntPtr pidl,
            [MarshalAs(UnmanagedType.LPWStr)]string pszName, NativeMethods.SHGNO uFlags, out IntPtr ppidlOut);
    }

    /// <summary>
    /// Enumerates the items of a shell folder; only Next, the first slot of the vtable, is
    /// declared.
    /// </summary>
    [Guid("000214F2-0000-0000-C000-000000000046"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        ComImport]
    interface IEnumIDList
    {
        /// <summary>
        /// rgelt is a single pointer, so only celt 1 can be received; a nonzero result or a
        /// pceltFetched of 0 ends enumeration.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Next(uint celt, out IntPtr rgelt, out int pceltFetched);
    }

    /// <summary>
    /// Filled by IShellLinkW.GetPath; CharSet.Unicode makes the fixed string fields UTF-16, as the
    /// W form expects.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct _WIN32_FIND_DATAW
    {
        public uint dwFileAttributes;
        public _FILETIME ftCreationTime;
        public _FILETIME ftLastAccessTime;
        public _FILETIME ftLastWriteTime;
        /// <summary>
        /// Size is nFileSizeHigh times 2^32 plus nFileSizeLow; for example, High 1 and Low 5 give
        /// 4294967301 bytes.
        /// </summary>
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        public uint dwReserved0;
        public uint dwReserved1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternateFileName;
    }

    /// <summary>
    /// Shell link COM interface, in vtable order up to SetPath.
    /// </summary>
    [Guid("000214F9-0000-0000-C000-000000000046"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        ComImport]
    interface IShellLinkW
    {
        /// <summary>
        /// Without PreserveSig a failing HRESULT surfaces as a COMException; cch must not exceed
        /// pszFile's capacity, and fFlags takes values such as SLGP_UNCPRIORITY.
        /// </summary>
        void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)]StringBuilder pszFile, int cch, ref _WIN32_FIND_DATAW pfd, uint fFlags);
        void GetIDList(out IntPtr ppidl);
        void SetIDList(IntPtr pidl);
        void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)]StringBuilder pszName, int cch);
        void SetDescription([MarshalAs(UnmanagedType.LPWStr)]string pszName);
        void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)]StringBuilder pszDir, int cch);
        void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)]string pszDir);
        void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)]StringBuilder pszArgs, int cch);
        void SetArguments([MarshalAs(UnmanagedType.LPWStr)]string pszArgs);
        void GetHotkey(out short pwHotkey);
        void SetHotkey(short wHotkey);
        void GetShowCmd(out int piShowCmd);
        void SetShowCmd(int iShowCmd);
        void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)]StringBuilder pszIconPath, int cch, out int piIcon);
        void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)]string pszIconPath, int iIcon);
        void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)]string pszPathRel, uint dwReserved);
        void Resolve(IntPtr hwnd, uint fFlags);
        /// <summary>
        /// Last declared slot, so later IShellLinkW methods cannot be called through this
        /// declaration.
        /// </summary>
        void SetPath([MarshalAs(UnmanagedType.LPWStr)]string pszFile);
    }

    /// <summary>
    /// The shell's ShellLink class; new creates the COM object.
    /// </summary>
    [Guid("00021401-0000-0000-C000-000000000046"),
        ClassInterface(ClassInterfaceType.None),
        ComImport]
    class CShellLink
    {
    }

    /// <summary>
    /// Shell, image-list and icon functions with the Windows SDK's values for the flags in use.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Not readonly, because a readonly static field cannot be passed by ref outside the static
        /// constructor, as BindToObject's riid requires; its value equals IShellFolder's Guid
        /// attribute.
        /// </summary>
        public static Guid IID_IShellFolder = new Guid("000214E6-0000-0000-C000-000000000046");

        public const int STGM_READ = 0x0;
        public const uint SLGP_UNCPRIORITY = 0x2;

        /// <summary>
        /// Values passed as nFolder to SHGetSpecialFolderLocation.
        /// </summary>
        public enum CSIDL
        {
            DESKTOP = 0x0000,
            PERSONAL = 0x0005,
            FAVORITES = 0x0006,
            MYMUSIC = 0x000d,
            MYVIDEO = 0x000e,
            DRIVES = 0x0011,
            NETWORK = 0x0012,
            NETHOOD = 0x0013,
            APPDATA = 0x001a,
            COOKIES = 0x0021,
            MYPICTURES = 0x0027,
        }

        /// <summary>
        /// Used in and out: the caller sets the bits to ask about, and the call leaves those the
        /// items hold; uint matches the native ULONG.
        /// </summary>
        [Flags]
        public enum SFGAO : uint
        {
            CANMONIKER = 0x00400000,
            FILESYSANCESTOR = 0x10000000,
            FOLDER = 0x20000000,
            FILESYSTEM = 0x40000000,
        }

        /// <summary>
        /// Combined to choose what EnumObjects lists; FOLDERS | NONFOLDERS gives 0x0060 for both.
        /// </summary>
        [Flags]
        public enum SHCONTF
        {
            FOLDERS = 0x0020,
            NONFOLDERS = 0x0040,
            INCLUDEHIDDEN = 0x0080,
        }

        /// <summary>
        /// FORPARSING | INFOLDER, 0x8001, asks for the parsing name relative to the folder.
        /// </summary>
        [Flags]
        public enum SHGNO
        {
            INFOLDER = 0x0001,
            FORPARSING = 0x8000,
        }

        /// <summary>
        /// LARGEICON is 0, the size used when SMALLICON is absent, so it cannot be tested as a bit.
        /// With SYSICONINDEX, SHGetFileInfo returns the system image list handle for
        /// ImageList_GetIcon; SMALLICON | SYSICONINDEX is 0x4001.
        /// </summary>
        [Flags]
        public enum SHGFI
        {
            LARGEICON = 0x0000,
            SMALLICON = 0x0001,
            OPENICON = 0x0002,
            PIDL = 0x0008,
            USEFILEATTRIBUTES = 0x0010,
            DISPLAYNAME = 0x0200,
            SYSICONINDEX = 0x4000,
        }

        [Flags]
        public enum FILE_ATTRIBUTE
        {
            /// <summary>
            /// Read by SHGetFileInfo only when USEFILEATTRIBUTES is set.
            /// </summary>
            NORMAL = 0x00000080,
        }

        [Flags]
        public enum ILD
        {
            NORMAL = 0x00000000,
        }

        /// <summary>
        /// uType, then the union of a string pointer, an offset and 260 ANSI characters; the
        /// pointer and the array together give the union its size on 32 and 64 bits.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct STRRET
        {
            /// <summary>
            /// uType tells which union member is filled; StrRetToBuf reads the struct accordingly.
            /// </summary>
            public uint uType;
            public IntPtr pOleStr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] cStr;
        }

        /// <summary>
        /// cbFileInfo must be this struct's marshaled size; the Unicode charset matches the W
        /// function the DllImport selects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEINFO
        {
            /// <summary>
            /// When an icon is requested, hIcon is a new handle the caller frees with DestroyIcon.
            /// </summary>
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        /// <summary>
        /// ppidl is a new ID list owned by the caller; the int result is an HRESULT.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, CSIDL nFolder, out IntPtr ppidl);

        /// <summary>
        /// ppshf is the desktop IShellFolder as a raw pointer, the root from which other folders
        /// are bound.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern int SHGetDesktopFolder(out IntPtr ppshf);

        /// <summary>
        /// Returns false for items outside the file system; pszPath needs capacity for a full path.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

        /// <summary>
        /// This overload needs SHGFI.PIDL in uFlags; the next one takes a path string.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(IntPtr pidl, FILE_ATTRIBUTE dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, SHGFI uFlags);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(string pszPath, FILE_ATTRIBUTE dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, SHGFI uFlags);

        /// <summary>
        /// Copies the STRRET text into pszBuf, at most cchBuf characters, and frees any string the
        /// STRRET owned.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int StrRetToBuf(IntPtr pstr, IntPtr pidl, StringBuilder pszBuf, int cchBuf);

        /// <summary>
        /// Returns a new icon handle that must be released with DestroyIcon.
        /// </summary>
        [DllImport("comctl32.dll")]
        public static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, ILD flags);

        /// <summary>
        /// The image count is the exclusive upper bound for indexes passed to ImageList_GetIcon.
        /// </summary>
        [DllImport("comctl32.dll")]
        public static extern int ImageList_GetImageCount(IntPtr himl);

        /// <summary>
        /// Releases icon handles from ImageList_GetIcon or SHGetFileInfo; returns false on failure.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DestroyIcon(IntPtr hIcon);
    }

}
