using System;
using System.Runtime.InteropServices;

namespace ValviTor
{
    /// <summary>
    /// Interop to access the Win32 function to get icons for file types.
    /// I would probably leave this alone unless you can't get the .net way to work.
    /// </summary>
    class Win32
    {
        #region flags and structs
        /// <summary>
        /// These flags are OR-ed into uFlags. SHGFI_LARGEICON is zero, so a large icon is what you
        /// get whenever SHGFI_SMALLICON is not set.
        /// </summary>
        public const uint SHGFI_ICON               = 0x100;     // get icon
        public const uint SHGFI_DISPLAYNAME        = 0x200;     // get display name
        public const uint SHGFI_ICONLOCATION       = 0x1000;    // get icon location
        public const uint SHGFI_LARGEICON          = 0x0;       // get large icon
        public const uint SHGFI_SMALLICON          = 0x1;       // get small icon

        /// <summary>
        /// What SHGetFileInfo fills in: the icon handle and index, the attributes, the display
        /// name and the type name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };
        #endregion

        #region imports
        /// <summary>
        /// cbSizeFileInfo should be the size of SHFILEINFO. With SHGFI_ICON the icon handle comes
        /// back inside psfi.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern IntPtr SHGetFileInfo(
            string pszPath,
            uint dwFileAttributes,
            ref SHFILEINFO psfi,
            uint cbSizeFileInfo,
            uint uFlags);
        #endregion
    }
}
