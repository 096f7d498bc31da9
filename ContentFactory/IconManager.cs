/*
 * Looks up shell icons for file types and for folders and turns them into WPF ImageSource objects.
 * It caches them per extension and keeps a single folder icon. Each lookup calls SHGetFileInfo to
 * get a native icon handle, then wraps that handle in a System.Drawing.Icon. ToImage turns it into
 * a BitmapSource through a temporary GDI bitmap. After that the native handles are released.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Collections.Generic;
using System.IO;

namespace ContentFactory
{
    public static class IconManager
    {
        /// <summary>
        /// Field order and the fixed buffer sizes of 260 and 80 characters must match the native
        /// layout, because SHGetFileInfo writes into this struct by reference.
        /// </summary>
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public IntPtr iIcon;
            public uint dwAttributes;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        /// <summary>
        /// Flags are OR-ed together, so 0x100 | 0x0 | 0x10 gives 0x110; SHGFI_LARGEICON is zero and
        /// adds no bit.
        /// </summary>
        public enum SHGFI
        {
            SHGFI_ICON = 0x000000100,
            SHGFI_LARGEICON = 0x000000000,
            SHGFI_USEFILEATTRIBUTES = 0x000000010
        }

        [DllImport("shell32.dll")]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Keys are upper-cased extensions, so "a.txt" and "B.TXT" share one cached image.
        /// </summary>
        private static readonly Dictionary<string, ImageSource> fileIcons;
        private static ImageSource directoryIcon;

        static IconManager()
        {
            fileIcons = new Dictionary<string, ImageSource>();
        }

        public static ImageSource GetFileIcon(string fileName)
        {
            var extension = Path.GetExtension(fileName).ToUpper();
            if (fileIcons.ContainsKey(extension))
            {
                return fileIcons[extension];
            }
            var info = new SHFILEINFO();
            var cbFileInfo = (uint)Marshal.SizeOf(info);
            // SHGFI_USEFILEATTRIBUTES makes the shell answer from the name and the given
            // attributes, so the file does not have to exist.
            var ret = SHGetFileInfo(fileName, 0, ref info, cbFileInfo, (uint)(SHGFI.SHGFI_ICON | SHGFI.SHGFI_LARGEICON | SHGFI.SHGFI_USEFILEATTRIBUTES));
            // A failed lookup is not cached, so the next call for that extension tries the shell
            // again.
            if (ret.Equals(IntPtr.Zero)) return null;
            var icon = System.Drawing.Icon.FromHandle(info.hIcon);
            var image = ToImage(icon);
            // Icon.FromHandle does not take ownership of the handle, so the handle is freed here,
            // after ToImage has finished reading it.
            DestroyIcon(info.hIcon);
            fileIcons.Add(extension, image);
            return image;
        }
        public static ImageSource GetDirectoryIcon()
        {
            // The folder icon is fetched on first use and then reused for every later call.
            if (directoryIcon == null)
            {
                var info = new SHFILEINFO();
                var cbFileInfo = (uint)Marshal.SizeOf(info);
                var ret = SHGetFileInfo(string.Empty, 0, ref info, cbFileInfo, (uint)(SHGFI.SHGFI_ICON | SHGFI.SHGFI_LARGEICON));
                if (ret.Equals(IntPtr.Zero)) return null;
                var icon = System.Drawing.Icon.FromHandle(info.hIcon);
                directoryIcon = ToImage(icon);
                DestroyIcon(info.hIcon);
            }
            return directoryIcon;
        }
        private static ImageSource ToImage(System.Drawing.Icon icon)
        {
            var iconBitmap = icon.ToBitmap();
            var iconHBitmap = iconBitmap.GetHbitmap();
            // CreateBitmapSourceFromHBitmap copies the pixels, which lets the GDI bitmap be
            // deleted on the next line without affecting the returned image.
            var image = Imaging.CreateBitmapSourceFromHBitmap(iconHBitmap, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(iconHBitmap);
            return image;
        }
    }

}
