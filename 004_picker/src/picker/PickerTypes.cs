using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace picker
{
    /// <summary>
    /// Icon kinds of sdFILEINFO: OTHERS is a file.
    /// </summary>
    public enum IconType
    {
        OTHERS
    }

    /// <summary>
    /// The Win32 SHFILEINFO that SHGetFileInfo fills, in its Unicode layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    /// <summary>
    /// A folder entry of pathPicker's list.
    /// </summary>
    public class DirInfo
    {
    }

    /// <summary>
    /// Placeholder child that gives an unread folder its expander.
    /// </summary>
    public class DummyTreeViewItem : TreeViewItem
    {
    }
}
