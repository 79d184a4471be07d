using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ellemex.Framework.Picker.DataModel
{
    /// <summary>
    /// Owns one absolute PIDL (item identifier list) until Free is called. Two instances are equal
    /// when the shell says their PIDLs name the same item.
    /// </summary>
    public class ItemIdentifierCollection
    {
        private IntPtr ptr;

        /// <summary>
        /// Holds no PIDL; IsEmpty is true for it, as for the desktop.
        /// </summary>
        public ItemIdentifierCollection()
        {
        }

        /// <summary>
        /// Takes ownership of the PIDL.
        /// </summary>
        public ItemIdentifierCollection(IntPtr pidl)
        {
            ptr = pidl;
        }

        public IntPtr Ptr
        {
            get { return ptr; }
        }

        /// <summary>
        /// The file-system path of the item, or null when it has none.
        /// </summary>
        public string Path
        {
            get
            {
                StringBuilder path = new StringBuilder(260);
                return NativeMethods.SHGetPathFromIDList(ptr, path) ? path.ToString() : null;
            }
        }

        public void Free()
        {
            if (ptr != IntPtr.Zero)
            {
                ILFree(ptr);
                ptr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// A null pointer or a list that starts with its zero terminator.
        /// </summary>
        public static bool IsEmpty(IntPtr pidl)
        {
            return pidl == IntPtr.Zero || Marshal.ReadInt16(pidl) == 0;
        }

        public override bool Equals(object obj)
        {
            ItemIdentifierCollection other = obj as ItemIdentifierCollection;
            return other != null && ILIsEqual(ptr, other.ptr);
        }

        /// <summary>
        /// Equal PIDLs name one item, so they have one path; items without a path share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            string path = Path;
            return path == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(path);
        }

        [DllImport("shell32.dll")]
        public static extern IntPtr ILCombine(IntPtr pidl1, IntPtr pidl2);

        [DllImport("shell32.dll")]
        private static extern void ILFree(IntPtr pidl);

        [DllImport("shell32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ILIsEqual(IntPtr pidl1, IntPtr pidl2);
    }
}
