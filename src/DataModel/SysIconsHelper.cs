/*
 * Turns the shell's system image list into frozen WPF images and brushes, held in lists indexed by
 * system icon index, and maps file names, extensions, PIDLs and special folders to those indexes.
 * Index lookups go through SHGetFileInfo; GetImageSource and GetBrush call EnsureIndex, which
 * reads every icon not yet converted from the current image list. Extension and special-folder
 * lookups are cached, failures included. SysIconsHelper holds one shared small-icon instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Ellemex.Framework.Picker.DataLibrary;

namespace Ellemex.Framework.Picker.DataModel
{
    internal class SystemImagesList
    {
        /// <summary>
        /// SMALLICON or LARGEICON, added to every SHGetFileInfo call so all indexes and images come
        /// from one image list size.
        /// </summary>
        private NativeMethods.SHGFI iconSizeFlag;
        public SystemImagesList(bool useLargeIcons)
        {
            iconSizeFlag = useLargeIcons ? NativeMethods.SHGFI.LARGEICON : NativeMethods.SHGFI.SMALLICON;
            // Loads every icon the system image list holds at construction, since EnsureIndex
            // fills up to the list's current count whatever index it is given.
            EnsureIndex(0);
        }

        /// <summary>
        /// images and brushes are parallel: entry i of each is made from system icon i, and both
        /// only grow at the end.
        /// </summary>
        private readonly List<ImageSource> images = new List<ImageSource>();
        private readonly List<System.Windows.Media.Brush> brushes = new List<System.Windows.Media.Brush>();
        /// <summary>
        /// Caches one index per extension, -1 included, so a failed lookup is not repeated; keys
        /// compare case-sensitively, so ".TXT" and ".txt" are looked up separately.
        /// </summary>
        private readonly Dictionary<string, int> extensionsHash = new Dictionary<string, int>();
        /// <summary>
        /// Same caching per special folder; several SpecialIcon values map to DESKTOP and share one
        /// entry.
        /// </summary>
        private readonly Dictionary<NativeMethods.CSIDL, int> specialIcons = new Dictionary<NativeMethods.CSIDL, int>();

        internal enum SpecialIcon
        {
            Search,
            Folder,
            UPnPRoot,
            UPnPServer,
            WebMediaRoot,
            DataFile,
        }

        /// <summary>
        /// Maps the icon to a special folder, resolves its PIDL and index once, then serves the
        /// cached value. Returns true only for a positive index, so -1 and 0 both count as not
        /// found.
        /// </summary>
        public bool GetSpecialIconIndex(SpecialIcon icon, out int index)
        {
            index = -1;
            NativeMethods.CSIDL id = NativeMethods.CSIDL.DESKTOP;
            switch (icon)
            {
                case SpecialIcon.Search:
                    id = NativeMethods.CSIDL.FAVORITES;
                    break;
                case SpecialIcon.Folder:
                    id = NativeMethods.CSIDL.COOKIES;
                    break;
                case SpecialIcon.UPnPRoot:
                    id = NativeMethods.CSIDL.DESKTOP;
                    break;
                case SpecialIcon.UPnPServer:
                    id = NativeMethods.CSIDL.NETWORK;
                    break;
                case SpecialIcon.WebMediaRoot:
                    id = NativeMethods.CSIDL.DESKTOP;
                    break;
                case SpecialIcon.DataFile:
                    id = NativeMethods.CSIDL.APPDATA;
                    break;
                default:
                    Trace.Assert(false, "Wrong icon type");
                    return false;
            }

            if (specialIcons.ContainsKey(id))
            {
                index = specialIcons[id];
            }
            else
            {
                IntPtr pidl = IntPtr.Zero;
                if (NativeMethods.SHGetSpecialFolderLocation(IntPtr.Zero, id, out pidl) == 0 && pidl != IntPtr.Zero)
                {
                    // GetIconIndex gives -1 on failure, and that value is cached too.
                    index = this.GetIconIndex(pidl);
                    Marshal.FreeCoTaskMem(pidl);
                }
                specialIcons[id] = index;
            }
            return 0 < index;
        }

        /// <summary>
        /// Returns the system icon index for an absolute PIDL, or -1 when SHGetFileInfo returns
        /// zero.
        /// </summary>
        public Int32 GetIconIndex(IntPtr pidl)
        {
            NativeMethods.SHFILEINFO shinfo = new NativeMethods.SHFILEINFO();
            IntPtr retPtr = NativeMethods.SHGetFileInfo(pidl, 0, ref shinfo, Marshal.SizeOf(shinfo), NativeMethods.SHGFI.PIDL | NativeMethods.SHGFI.SYSICONINDEX | iconSizeFlag);

            return retPtr != IntPtr.Zero ? shinfo.iIcon : -1;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool TryGetIconIndex(string fileName, out Int32 index)
        {
            index = 0;
            try
            {
                // Not only file names, could be entire URI strings
                fileName = new Uri(fileName).LocalPath;
                NativeMethods.SHFILEINFO shinfo = new NativeMethods.SHFILEINFO();
                IntPtr retPtr = NativeMethods.SHGetFileInfo(fileName, 0, ref shinfo, Marshal.SizeOf(shinfo), NativeMethods.SHGFI.SYSICONINDEX | iconSizeFlag);
                index = shinfo.iIcon;

                return retPtr != IntPtr.Zero;
            }
            catch (Exception e)
            {
                e.Assert();
                throw;
            }
        }

        /// <summary>
        /// A null extension is asserted and returns false. USEFILEATTRIBUTES lets the shell answer
        /// for "*" plus the extension without a real file, so ".txt" is asked as "*.txt".
        /// </summary>
        public bool TryGetIconIndexByExtension(string extension, out Int32 index)
        {
            Trace.Assert(extension != null);
            if (extension == null)
            {
                index = 0; return false;
            }

            if (extensionsHash.ContainsKey(extension))
            {
                index = extensionsHash[extension];
                return index != -1;
            }
            else
            {
                var shinfo = new NativeMethods.SHFILEINFO();
                IntPtr retPtr = NativeMethods.SHGetFileInfo("*" + extension, 0, ref shinfo, Marshal.SizeOf(shinfo), NativeMethods.SHGFI.USEFILEATTRIBUTES | NativeMethods.SHGFI.SYSICONINDEX | iconSizeFlag);
                bool ok = retPtr != IntPtr.Zero;

                index = ok ? shinfo.iIcon : -1;
                extensionsHash[extension] = index;
                return ok;
            }
        }

        /// <summary>
        /// Returns null when the index is past the list even after EnsureIndex reloads it;
        /// GetImageSource below follows the same rule.
        /// </summary>
        public System.Windows.Media.Brush GetBrush(Int32 index)
        {
            return EnsureIndex(index) ? brushes[index] : null; 
        }

        public ImageSource GetImageSource(Int32 index)
        {
            return EnsureIndex(index) ? images[index] : null;
        }

        /// <summary>
        /// Null when the special folder gives no positive index.
        /// </summary>
        public ImageSource GetSpecialIcon(SpecialIcon icon)
        {
            int index = -1;
            return this.GetSpecialIconIndex(icon, out index) ? this.GetImageSource(index) : null;
        }

        /// <summary>
        /// Returns true at once when the index is loaded; otherwise reads the current system image
        /// list through the desktop's SHGetFileInfo and converts every icon from the loaded count
        /// up to the list's count. Example: 40 loaded, the list holds 45, index 42 asked: icons 40
        /// to 44 are added and true is returned.
        /// </summary>
        private Boolean EnsureIndex(Int32 iconIndex)
        {
            if (iconIndex < images.Count)
                return true;

            IntPtr pidl = IntPtr.Zero;
            if (NativeMethods.SHGetSpecialFolderLocation(IntPtr.Zero, NativeMethods.CSIDL.DESKTOP, out pidl) != 0)
            {
                return false; // failed to get the desktop pidl
            }

            NativeMethods.SHFILEINFO info = new NativeMethods.SHFILEINFO();
            // With SYSICONINDEX the return value is the system image list handle, not a success
            // flag.
            IntPtr imageListPtr = NativeMethods.SHGetFileInfo(pidl, 0, ref info, Marshal.SizeOf(info), NativeMethods.SHGFI.PIDL | NativeMethods.SHGFI.SYSICONINDEX | iconSizeFlag);
            Marshal.FreeCoTaskMem(pidl);
            if (imageListPtr == IntPtr.Zero)
            {
                return false; // Unsuccessful
            }

            Int32 iconCount = NativeMethods.ImageList_GetImageCount(imageListPtr);
            for (Int32 i = images.Count; i < iconCount; ++i)
            {
                IntPtr iconPtr = NativeMethods.ImageList_GetIcon(imageListPtr, i, NativeMethods.ILD.NORMAL);
                using (System.Drawing.Icon ic = System.Drawing.Icon.FromHandle(iconPtr))
                {
                    // The icon is encoded as PNG into a memory stream, which becomes the
                    // BitmapImage's source.
                    MemoryStream stream = new MemoryStream();
                    Bitmap bitmap = ic.ToBitmap();
                    bitmap.Save(stream, ImageFormat.Png);
                    bitmap.Dispose();

                    BitmapImage platformImage = new BitmapImage();
                    platformImage.BeginInit();
                    platformImage.StreamSource = stream;
                    platformImage.EndInit();
                    // Freezing makes the image and the brush read-only and usable from threads
                    // other than the one that built them.
                    platformImage.Freeze();
                    images.Add(platformImage);

                    ImageBrush brush = new ImageBrush(platformImage);
                    // The brush draws the icon at its own size, left-aligned and vertically
                    // centred.
                    brush.Stretch = Stretch.None;
                    brush.AlignmentX = AlignmentX.Left;
                    brush.AlignmentY = AlignmentY.Center;
                    brush.Freeze();
                    brushes.Add(brush);
                }
                // FromHandle does not own the icon, so the handle from ImageList_GetIcon is
                // destroyed here.
                NativeMethods.DestroyIcon(iconPtr);
            }
            return iconIndex < images.Count;
        }
    }

    internal static class SysIconsHelper
    {
        /// <summary>
        /// One shared small-icon list, built by the static initializer.
        /// </summary>
        static private readonly SystemImagesList small = new SystemImagesList(false);
        public static SystemImagesList SmallIcons { get { return small; } }
    }
}
