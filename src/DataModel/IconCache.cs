/*
 * Turns icons from a native image list into frozen WPF images and caches them by image-list handle
 * and index, so each icon is read from native code only once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Shell;

namespace Ellemex.Framework.Picker.DataModel
{
    internal static class IconCache
    {
        private static Dictionary<String, ImageSource> icons =
            new Dictionary<String, ImageSource>();

        public static ImageSource GetIcon(IntPtr imageListHandle, Int32 index)
        {
            // For example, handle 4660 with index 3 gives the key "4660:3".
            String key = String.Format(CultureInfo.InvariantCulture, "{0}:{1}",
                imageListHandle, index);
            ImageSource result = null;
            if (icons.TryGetValue(key, out result))
            {
                return result;
            }
            IntPtr hIcon = NativeMethods.ImageList_GetIcon(imageListHandle, index, NativeMethods.ILD.NORMAL);
            // When no icon is found, result stays null and that null is cached too, so later calls
            // return null without trying again.
            if (hIcon != IntPtr.Zero)
            {
                result = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                    hIcon, System.Windows.Int32Rect.Empty, null);
                // The bitmap is a copy, so the native icon can be destroyed. Freezing lets other
                // threads use the image.
                NativeMethods.DestroyIcon(hIcon);
                result.Freeze();
            }
            icons[key] = result;
            return result;
        }
    }
}
