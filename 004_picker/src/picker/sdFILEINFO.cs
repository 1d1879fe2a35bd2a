/*
 * Holds one list entry's name, full path, icon and folder flag. The constructor that takes a path
 * picks the icon: files of type OTHERS get a shell icon if their name has an extension, or a
 * generic file image if it has none. Any other IconType gets the one shared folder image and
 * counts as a folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;

namespace picker
{
    public class sdFILEINFO
    {
       
        public const uint SHGFI_DISPLAYNAME = 0x000000200;      // get display name
        public const uint SHGFI_TYPENAME = 0x000000400;         // get type name
        public const uint SHGFI_ICON = 0x000000100;     // get icon
        public const uint SHGFI_LARGEICON = 0x000000000;        // get large icon
        public const uint SHGFI_SMALLICON = 0x000000001;        // get small icon


        //absolute address
        private static BitmapImage folderImg = new BitmapImage(new Uri("pack://application:,,,/picker;component/Images/folder.png", UriKind.Absolute));
        private static Dictionary<string, BitmapImage> DicIcon = new Dictionary<string, BitmapImage>();
        
        private string name;
        public string Name
        {
            get { return name; }
            set { if (name != value) name = value; }
        }

        private string full_name;
        public string FullName
        {
            get { return full_name; }
            set { if (full_name != value) full_name = value; }
        }

        private BitmapImage m_bmpImage;
        public BitmapImage BmpImg
        {
            get { return m_bmpImage; }
            set { m_bmpImage = value; }
        }

        private bool is_folder;
        public bool IsFolder
        {
            get { return is_folder; }
            set { if (is_folder != value) is_folder = value; }
        }

        
        [DllImport("shell32.dll", EntryPoint = "SHGetFileInfo", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(
        string pszPath,
        uint dwFileAttributes,
        ref SHFILEINFO psfi,
        uint cbSizeFileInfo,
        uint uFlags
        );

        /// <summary>
        /// Frees the icon handle that SHGetFileInfo allocates for SHGFI_ICON.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);

        public sdFILEINFO()
        {
            Name = "";
            FullName="";
        }

        /// <summary>
        /// The icon is loaded at once, so FullName must be a real path when it is needed.
        /// </summary>
        public sdFILEINFO(string _Name, string _FullName, IconType icnType)
        {
            this.Name = _Name;
            this.FullName = _FullName;
            GetIconImg(icnType);
        }

        public void GetIconImg(IconType icntype)
        {

            if (icntype == IconType.OTHERS)
            {
                // A name with no dot, such as "README", gets the generic image and leaves IsFolder
                // unchanged.
                if (this.Name.LastIndexOf('.') == -1)
                {
                    this.BmpImg = new BitmapImage(new Uri("pack://application:,,,/picker;component/Images/file.png", UriKind.Absolute));
                }
                else
                {

                    SHFILEINFO shinfo;
                    shinfo = new SHFILEINFO();

                    // With no size flag (SHGFI_LARGEICON is zero), the shell returns the large
                    // icon for the file in hIcon.
                    SHGetFileInfo(FullName, 0, ref shinfo, (uint)Marshal.SizeOf(shinfo), SHGFI_ICON);

                    Icon ic = Icon.FromHandle(shinfo.hIcon);
                    using Bitmap bitmap = ic.ToBitmap();
                    // The bitmap copy is made first, and then the icon handle that SHGetFileInfo
                    // allocated is freed.
                    DestroyIcon(shinfo.hIcon);

                    MemoryStream ms = new MemoryStream();
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    m_bmpImage = new BitmapImage();
                    m_bmpImage.BeginInit();
                    // Save leaves the stream at its end, so it is rewound for BitmapImage to read
                    // from the start.
                    ms.Seek(0, SeekOrigin.Begin);
                    m_bmpImage.StreamSource = ms;
                    m_bmpImage.EndInit();

                    is_folder = false;
                }
            }
            else
            {
                // Every folder shares one static BitmapImage instead of loading a new one each
                // time.
                this.BmpImg = folderImg;
                is_folder = true;
            }

       }

        
    }
}
