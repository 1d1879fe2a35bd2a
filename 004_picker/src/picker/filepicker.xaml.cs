/*
 * A WPF dialog that lets the user browse fixed and removable drives in a folder tree and pick
 * files from a list of the chosen folder, filtered by one extension at a time. The tree fills
 * lazily: each drive or folder node carries a dummy child until its first expansion, when
 * item_Expanded swaps the dummy for the real subfolders. Selecting a node rebuilds a path string
 * from the node headers, and CreateList asks FileSystemExplorerService for that folder's matching
 * files to show in the list. Skin color, background and language come from machine-wide registry
 * values, which are read at construction and read again whenever WMI reports a change. A caller
 * sets DefaultPath and FileFilter before the window loads, then reads SelectFolder, SelectedFiles
 * or GetSelectedItems once the dialog returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using System.Linq;
using System.Management;
using System.Globalization;

namespace picker
{
    public partial class filePicker : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Trimmed start folder used by Window_Loaded to open the tree; an empty string means the
        /// tree opens with no folder selected.
        /// </summary>
        private string defaultPath = "";
        /// <summary>
        /// A '|'-separated list of patterns such as "*.txt|*.log". It is split only once, in
        /// Window_Loaded, so changing it after the window has loaded has no effect on the combo
        /// box.
        /// </summary>
        private string fileFilter = "*.*";
        private IList<string> _fileFilterItems = new List<string>();
        private IList<sdFILEINFO> _currentItems;
        /// <summary>
        /// Bound through the public SelectMode property; Extended lets the user pick several files
        /// at once.
        /// </summary>
        private SelectionMode _selectionMode = SelectionMode.Extended;
        /// <summary>
        /// Numeric form of the registry Color value, updated only when that value differs from the
        /// current Color string.
        /// </summary>
        private int skin_color = 0;

        /// <summary>
        /// Language code from the OS culture, used by RegGetValue as the Lang fallback when the
        /// registry key is absent.
        /// </summary>
        private string DefLangId = "eng";
        /// <summary>
        /// Set when the close image is pressed and cleared when the mouse leaves it, so a release
        /// closes the dialog only if the press began on the image.
        /// </summary>
        private bool bClosePressed = false;
        /// <summary>
        /// Receives the same rebuilt path as TreePath in GetTreePath; it is cleared on each
        /// selection.
        /// </summary>
        private string treCurrentPath = "";
        /// <summary>
        /// Folder path of the selected tree node, such as "D:\Data\Img", or empty when no folder is
        /// selected. CreateList reads it.
        /// </summary>
        private string TreePath = "";
        /// <summary>
        /// Extension in use for the file list, such as ".txt", or the literal "*.*" for every file;
        /// GetChildFiles compares file extensions against it.
        /// </summary>
        private string extFilter = "";

        LogFile logfile = new LogFile();
        List<string> FileFileterItems = new List<string>();

        public event PropertyChangedEventHandler PropertyChanged;
        private string _color = "0";
        /// <summary>
        /// Skin color as the string form of the registry integer; a change is raised only when the
        /// new value differs, so rereading an unchanged registry value updates no binding.
        /// </summary>
        public string Color
        {
            get { return _color; }
            set
            {
                if (_color != value)
                {
                    _color = value;
                    OnPropertyChanged("Color");
                }
            }
        }
        private string _bgcolor = "0";
        /// <summary>
        /// Background setting as the string form of the registry value named "Bg", with "1" as its
        /// default.
        /// </summary>
        public string bgColor
        {
            get { return _bgcolor; }
            set
            {
                if (_bgcolor != value)
                {
                    _bgcolor = value;
                    OnPropertyChanged("bgColor");
                }
            }
        }

        private string _lang = "eng";
        /// <summary>
        /// Language code such as "eng" or "cht", taken from the registry or, without the key, from
        /// GetDefaultLangId.
        /// </summary>
        public string Lang
        {
            get { return _lang; }
            set
            {
                if (_lang != value)
                {
                    _lang = value;
                    OnPropertyChanged("Lang");
                }
            }
        }

        private string select_folder = null;
        /// <summary>
        /// Folder path of the last tree selection, copied from TreePath; it is empty when the
        /// selected node yields no path.
        /// </summary>
        public string SelectFolder
        {
            get
            {
                return select_folder;
            }

            set
            {
                if (select_folder != value)
                {
                    select_folder = value;
                    OnPropertyChanged("SelectFolder");
                }
            }
        }
        private string _selectedFiles = "";
        /// <summary>
        /// Name only, without the folder, of one selected file; GetSelectedItems returns full paths
        /// for every selection.
        /// </summary>
        public string SelectedFiles
        {
            get
            {
                return _selectedFiles;
            }
            set
            {
                if (_selectedFiles != value)
                {
                    _selectedFiles = value;
                    OnPropertyChanged("SelectedFiles");
                }
            }
        }

        public string DefaultPath
        {
            get
            {
                return defaultPath;
            }

            set
            {
                if (defaultPath != value)
                {
                    // Example: "D:\Data\" has its last backslash at index 7, which is the final
                    // index and above 2, so it is stored as "D:\Data"; "D:\" has it at index 2 and
                    // is kept whole.
                    string tPath = value;
                    // A trailing backslash is removed, so "D:\Data\" is stored as "D:\Data", but a
                    // drive root such as "D:\" keeps it. The value must not be null.
                    int pos = tPath.LastIndexOf('\\');
                    if (pos != -1)
                    {
                        if (pos == tPath.Length - 1 && pos > 2) tPath = tPath.Remove(pos);
                    }
                    defaultPath = tPath;
                }
            }
        }

        public string FileFilter
        {
            get
            {
                return fileFilter;
            }

            set
            {
                // No change notification is raised, because nothing reads the filter until
                // Window_Loaded parses it.
                if (fileFilter != value)
                    fileFilter = value;
            }
        }

        public IList<string> FileFilterItems
        {
            get
            {
                // A null assigned through the setter is replaced with an empty list on the next
                // read, so readers never get null.
                if (_fileFilterItems == null)
                    _fileFilterItems = new List<string>();

                return _fileFilterItems;
            }

            set
            {
                _fileFilterItems = value;
                OnPropertyChanged("FileFilterItems");
            }
        }

        public IList<sdFILEINFO> CurrentItems
        {
            get
            {
                // Same lazy rule as FileFilterItems: a null value reads back as an empty list.
                if (_currentItems == null)
                {
                    _currentItems = new List<sdFILEINFO>();
                }

                return _currentItems;
            }

            set
            {
                _currentItems = value;
                OnPropertyChanged("CurrentItems");
            }
        }

        public SelectionMode SelectMode
        {
            get { return _selectionMode; }
            set
            {
                if (_selectionMode != value)
                {
                    _selectionMode = value;
                    OnPropertyChanged("SelectMode");
                }
            }
        }

        public filePicker()
        {
            InitializeComponent();
            // The window is its own binding source, so the XAML can bind to Color, Lang,
            // CurrentItems and the other properties defined here.
            this.DataContext = this;
            // get default language
            DefLangId = GetDefaultLangId();
            RegGetValue("Color");
            RegGetValue("Lang");
            RegGetValue("bgColor");
            // The watchers start only after the first reads, so later registry edits are applied
            // through the same RegGetValue path.
            mntColorChange();
            mntLangChange();
            mntBgColorChange();
            // Selected is a routed event that bubbles up from each TreeViewItem, so one handler on
            // the tree sees the selection of every node, including nodes created later.
            this.treeV1.AddHandler(TreeViewItem.SelectedEvent, new RoutedEventHandler(this.TreV1SelectEventHandler));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            int pos = 0;
            int nStart = 0;
            List<string> FileFilterArray = new List<string>();
            // Example: "*.txt|*.log" gives nStart 5; the loop adds "*.txt", sets extFilter to
            // ".txt", moves pos to 6, finds no further '|', and the last step adds "*.log".
            nStart = fileFilter.IndexOf('|');
            // pos is still 0 here, so only the lack of a '|' decides this branch; a single filter
            // such as "*.txt" yields one item and extFilter ".txt".
            if (pos == 0 && nStart == -1)
            {
                FileFilterArray.Add(fileFilter);
                extFilter = fileFilter.Substring(1);
            }
            else
            {
                while (nStart != -1)
                {
                    string tSubFilterStr = fileFilter.Substring(pos, nStart - pos);
                    FileFilterArray.Add(tSubFilterStr);
                    if (extFilter == "") extFilter = tSubFilterStr.Substring(1);
                    // pos skips past the '|' so that the next search and the next Substring begin
                    // at the following pattern.
                    pos = nStart = nStart + 1;
                    nStart = fileFilter.IndexOf('|', pos);
                }
                FileFilterArray.Add(fileFilter.Substring(pos));
            }
            FileFilterItems = FileFilterArray;
            // Choosing the first filter lets cmbx_FilesType_SelectionChanged set extFilter from
            // the combo box whenever this changes its selection.
            cmbx_FilesType.SelectedIndex = 0;

            this.LoadDirectories();

            tri_Desktop.IsExpanded = true;
            // A missing or empty DefaultPath leaves the tree with only the desktop node expanded
            // and no folder selected.
            if (defaultPath != "" && Directory.Exists(defaultPath))
            {
                // The first two characters, such as "D:", are matched against each drive node's
                // name, such as "D:\".
                string tDriveLetter = defaultPath.Substring(0, 2);
                for (int i = 0; i < tri_Desktop.Items.Count; i++)
                {
                    string driveName = "";
                    TreeViewItem curItem = tri_Desktop.Items[i] as TreeViewItem;
                    if (curItem != null)
                    {
                        driveName = curItem.Tag.ToString();
                        if (driveName.Contains(tDriveLetter))
                        {
                            // Expanding raises item_Expanded at once, which fills this drive's
                            // folders, so OpenTreePath below has children to search.
                            curItem.IsExpanded = true;
                            // Index 3 skips the "D:\" prefix, so the walk starts at the first
                            // folder name under the root.
                            OpenTreePath(curItem, defaultPath, 3);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Full paths of all files currently selected in the list, in the list's selection order;
        /// the result is empty when nothing is selected.
        /// </summary>
        public List<string> GetSelectedItems()
        {
            List<string> pathArray = new List<string>();
            foreach (sdFILEINFO item in lstv_fileView.SelectedItems)
            {
                pathArray.Add(item.FullName);
            }
            return pathArray;
        }

        private void RegGetValue(string vName)
        {
            // The settings are read from the local machine hive, not the user's hive, so one value
            // serves every user.
            RegistryKey myKey = Microsoft.Win32.Registry.LocalMachine;
            string RegPath = @"Software\Norrano\AppCenter";
            int regData = 0;
            int regData1 = 0;
            // The casts throw if a value has an unexpected type; the exception is logged and the
            // property keeps its previous value.
            try
            {
                myKey = myKey.OpenSubKey(RegPath); // 開啟機碼

                // The key opened without error, but a value missing under it still yields the
                // defaults 0, "eng" and 1.
                if (myKey != null)
                {
                    switch (vName)
                    {
                        case "Color":
                            regData = (int)myKey.GetValue("Color", 0);
                            if (Color != regData.ToString())
                            {
                                skin_color = regData;
                                Color = regData.ToString();
                            }
                            break;
                        case "Lang": // 讀取語系設定
                            Lang = (string)myKey.GetValue("Lang", "eng");
                            break;
                        case "bgColor":
                            regData1 = (int)myKey.GetValue("Bg", 1);
                            if (bgColor != regData1.ToString()) bgColor = regData1.ToString();
                            break;
                    }
                }
                else
                {
                    switch (vName)
                    {
                        case "Color":
                            Color = "0";
                            break;
                        case "Lang":
                            Lang = DefLangId;
                            break;
                        case "bgColor":
                            bgColor = "1";
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                logfile.wrLog("[ex254]: Read Color or Lang fail, " + e.Message, true);
            }
            finally
            {
                if (myKey != null)
                    myKey.Close();
            }
        }

        /// <summary>
        /// The language comes from the formatting culture, while the Chinese variant is chosen by
        /// the UI culture's LCID. Example: a culture whose name is "deu" returns "ger", and "fas"
        /// returns "per".
        /// </summary>
        public string GetDefaultLangId()
        {
            CultureInfo ci = CultureInfo.CurrentCulture;
            int lcidUI = CultureInfo.CurrentUICulture.LCID;
            switch (ci.ThreeLetterISOLanguageName)
            {
                case "zho":
                    switch (lcidUI)
                    {
                        // These three LCIDs choose "cht"; every other Chinese UI culture, listed
                        // or not, gets "chs".
                        case 3076:
                        case 5124:
                        case 1028:
                            return "cht";
                        case 4100:
                        case 2052:
                            return "chs";
                        default:
                            return "chs";
                    }
                case "rus":
                    return "rus";
                case "jpn":
                    return "jap";
                case "kor":
                    return "kor";
                case "spa":
                    return "spa";
                case "fra":
                    return "fra";
                case "swe":
                    return "swe";
                case "por":
                    return "por";
                case "vie":
                    return "vie";
                case "tur":
                    return "tur";
                case "pol":
                    return "pol";
                case "tha":
                    return "tha";
                case "fas":
                    return "per";
                case "ara":
                    return "ara";
                case "deu":
                    return "ger";
                case "ind":
                    return "ind";
                case "ita":
                    return "ita";
                default:
                    return "eng";
            }
        }

        private void mntColorChange()
        {
            try
            {
                // WQL string literals escape backslashes, so each "\\\\" in C# becomes "\\" in the
                // query and stands for one backslash in the key path.
                WqlEventQuery query =
                new WqlEventQuery(
                    "SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
                          "AND KeyPath = 'SOFTWARE\\\\NORRANO\\\\AppCenter' AND ValueName='Color'");

                ManagementEventWatcher watcher = new ManagementEventWatcher(query);
                // EventArrived is raised on a watcher thread, not the UI thread, so RegGetValue
                // and its property changes run on that thread.
                watcher.EventArrived += new EventArrivedEventHandler(ColorChangedHandleEvent);
                watcher.Start();
                // Stopped and released when the window closes, so no event reaches a closed window.
                this.Closed += (s, a) => { watcher.Stop(); watcher.Dispose(); };
            }
            catch (Exception e)
            {
                logfile.wrLog("[ex113]: " + e.Message, true);
            }
        }

        /// <summary>
        /// Same as mntColorChange but for the value named Lang, which RegGetValue reloads into the
        /// Lang property.
        /// </summary>
        private void mntLangChange()
        {
            try
            {
                WqlEventQuery query =
                    new WqlEventQuery(
                        "SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
                              "AND KeyPath = 'SOFTWARE\\\\NORRANO\\\\AppCenter' AND ValueName='Lang'");

                ManagementEventWatcher watcher = new ManagementEventWatcher(query);
                watcher.EventArrived += new EventArrivedEventHandler(LangChangedHandleEvent);
                watcher.Start();
                // Stopped and released when the window closes, so no event reaches a closed window.
                this.Closed += (s, a) => { watcher.Stop(); watcher.Dispose(); };
            }
            catch (Exception e)
            {
                logfile.wrLog("[ex141]: " + e.Message, true);
            }
        }

        /// <summary>
        /// Watches the value named Bg, which RegGetValue("bgColor") loads into the bgColor
        /// property.
        /// </summary>
        private void mntBgColorChange()
        {
            try
            {
                WqlEventQuery query =
                new WqlEventQuery(
                    "SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
                          "AND KeyPath = 'SOFTWARE\\\\NORRANO\\\\AppCenter' AND ValueName='Bg'");

                ManagementEventWatcher watcher = new ManagementEventWatcher(query);
                watcher.EventArrived += new EventArrivedEventHandler(bgColorChangedHandleEvent);
                watcher.Start();
                // Stopped and released when the window closes, so no event reaches a closed window.
                this.Closed += (s, a) => { watcher.Stop(); watcher.Dispose(); };
            }
            catch (Exception e)
            {
                logfile.wrLog("[ex176]: " + e.Message, true);
            }
        }

        private void LoadDirectories()
        {
            // Get the collection of the logical drives.
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                  // Network, optical and other drive types are left out, so they never appear in
                  // the tree.
                  if (drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Removable)
                    tri_Desktop.Items.Add(GetItem(drive));
            }
        }

        /// <summary>
        /// The placeholder child makes an unexpanded node show an expand arrow before its folders
        /// are read.
        /// </summary>
        private void AddDummy(TreeViewItem item)
        {
            item.Items.Add(new DummyTreeViewItem());
        }

        /// <summary>
        /// Drive nodes use drive.Name, such as "C:\", as header; GetTreePath relies on that ":\" to
        /// know where a path begins.
        /// </summary>
        private TreeViewItem GetItem(DriveInfo drive)
        {
            var item = new TreeViewItem
            {
                Header = drive.Name,
                DataContext = drive,
                Tag = drive
            };
            AddDummy(item);

            item.Expanded += item_Expanded;
            return item;
        }

        /// <summary>
        /// True only until the first expansion, because item_Expanded removes the dummy before
        /// adding real children.
        /// </summary>
        private bool HasDummy(TreeViewItem item)
        {
            return item.HasItems && item.Items.OfType<TreeViewItem>().ToList().FindAll(tvi => tvi is DummyTreeViewItem).Count > 0;
        }

        private void RemoveDummy(TreeViewItem item)
        {
            List<TreeViewItem> dummyList = item.Items.OfType<TreeViewItem>().ToList().FindAll(tvi => tvi is DummyTreeViewItem);
            foreach (TreeViewItem dummy in dummyList)
            {
                item.Items.Remove(dummy);
            }
        }

        /// <summary>
        /// Folder nodes show only the folder name; the full path is rebuilt from the chain of
        /// headers, not taken from the Tag.
        /// </summary>
        private TreeViewItem GetItem(DirectoryInfo directory)
        {
            var item = new TreeViewItem
            {
                Header = directory.Name,
                DataContext = directory,
                Tag = directory
            };
            AddDummy(item);

            item.Expanded += item_Expanded;
            return item;
        }

        private TreeViewItem GetItem(FileInfo file)
        {
            var item = new TreeViewItem
            {
                Header = file.Name,
                DataContext = file,
                Tag = file
            };
            return item;
        }

        /// <summary>
        /// Builds the path by prepending headers while walking up the parents. Example: selecting
        /// "Img" under "Data" under "D:\" first gives "\Img"; the recursive call for "Data" sees
        /// the drive parent and prepends "Data" and then "D:\", giving "D:\Data\Img".
        /// </summary>
        private void GetTreePath(TreeViewItem vItem, ref string TrePath, ref string FullPath)
        {
            string tItemName = "";
            string parentName = "";
            TreeViewItem tParentItem = vItem.Parent as TreeViewItem;
            // A node without a TreeViewItem parent leaves both paths unchanged.
            if (tParentItem == null) return;
            parentName = tParentItem.Header.ToString();
            if (parentName.Contains(":\\"))
            {
                // The first three characters, such as "D:\", already end with the separator, so
                // none is inserted between drive and folder.
                parentName = parentName.Substring(0, 3);
                TrePath = TrePath.Insert(0, vItem.Header.ToString());
                TrePath = TrePath.Insert(0, parentName);
                FullPath = TrePath;
            }
            else
            {
                tItemName = vItem.Header.ToString();

                TrePath = TrePath.Insert(0, tItemName);
                // When vItem itself is a drive node its header such as "D:\" is inserted with no
                // separator in front, and the walk stops there.
                if (!tItemName.Contains(":\\")) TrePath = TrePath.Insert(0, "\\");
                FullPath = TrePath;
                if (!tItemName.Contains(":\\")) GetTreePath(tParentItem, ref TrePath, ref FullPath);
            }
        }

        /// <summary>
        /// The three handlers below reload one setting each; they run on the watcher's thread.
        /// </summary>
        private void ColorChangedHandleEvent(object sender, EventArrivedEventArgs e)
        {
            RegGetValue("Color");
        }
        private void LangChangedHandleEvent(object sender, EventArrivedEventArgs e)
        {
            RegGetValue("Lang");
        }
        private void bgColorChangedHandleEvent(object sender, EventArrivedEventArgs e)
        {
            RegGetValue("bgColor");
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by pressing anywhere on it that does not handle the
            // press first.
            DragMove();
        }

        private void img_Close_MouseEnter(object sender, MouseEventArgs e)
        {
            Image tImg = sender as Image;
            if (tImg == null) return;
            this.Cursor = Cursors.Hand;
            Uri onImg;

            switch (tImg.Name)
            {
                case "img_Close":
                    onImg = new Uri("pack://application:,,,/picker;component/Images/close_on.png", UriKind.Absolute);
                    tImg.Source = new BitmapImage(onImg);
                    break;
            }
        }

        private void img_Close_MouseLeave(object sender, MouseEventArgs e)
        {
            Image tImg = sender as Image;
            if (tImg == null) return;
            this.Cursor = Cursors.Arrow;
            switch (tImg.Name)
            {
                case "img_Close":
                    tImg.Source = new BitmapImage(new Uri("pack://application:,,,/picker;component/Images/close_nor.png", UriKind.Absolute));
                    // A press that leaves the image no longer closes the dialog on a later release.
                    bClosePressed = false;
                    break;
            }
        }

        private void img_Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image tImg = sender as Image;
            if (tImg == null) return;
            switch (tImg.Name)
            {
                case "img_Close":
                    tImg.Source = new BitmapImage(new Uri("pack://application:,,,/picker;component/Images/close_dwn.png", UriKind.Absolute));
                    bClosePressed = true;
                    break;
            }
            // Handled stops the press from bubbling to Window_MouseLeftButtonDown, which would
            // start DragMove instead of a click.
            e.Handled = true;

        }

        private void img_Close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Image tImg = sender as Image;
            if (tImg == null) return;
            switch (tImg.Name)
            {
                case "img_Close":
                    // Setting DialogResult closes a window shown with ShowDialog; a release
                    // without a matching press is ignored.
                    if (bClosePressed) DialogResult = false;
                    break;
            }
        }

        private void TreV1SelectEventHandler(object sender, RoutedEventArgs e)
        {
            TreeViewItem tSelItem = e.OriginalSource as TreeViewItem;
            DependencyObject tParentItem = tSelItem.Parent;
            string driveName = tSelItem.Header.ToString();
            // Remove(0) empties the strings, because GetTreePath prepends to whatever they already
            // hold.
            if (treCurrentPath.Length != 0) treCurrentPath = treCurrentPath.Remove(0);
            if (TreePath.Length != 0) TreePath = TreePath.Remove(0);
            // For a node whose parent is not a TreeViewItem, TreePath stays empty and CreateList
            // clears the file list.
            if (tParentItem is TreeViewItem) GetTreePath(tSelItem, ref TreePath, ref treCurrentPath);
            if (TreePath != null) SelectFolder = TreePath;
            CreateList(TreePath);
        }

        void item_Expanded(object sender, RoutedEventArgs e)
        {
            var item = (TreeViewItem)sender;

            // Only the first expansion reads the disk; later expansions find no dummy and keep the
            // children already loaded.
            if (HasDummy(item))
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;

                // The dummy goes first; if reading the folders then fails, the node stays empty
                // and a later expansion does not retry.
                RemoveDummy(item);
                ExploreDirectories(item);

                this.Cursor = System.Windows.Input.Cursors.Arrow;

                item.BringIntoView();
            }
        }

        private void ExploreDirectories(TreeViewItem item)
        {
            DirectoryInfo di = null;
            // A drive is read from its root folder; a file tag falls back to its containing
            // folder.
            if (item.Tag is DriveInfo) di = ((DriveInfo)item.Tag).RootDirectory;
            if (item.Tag is DirectoryInfo) di = (DirectoryInfo)item.Tag;
            if (item.Tag is FileInfo) di = ((FileInfo)item.Tag).Directory;
            if (object.ReferenceEquals(di, null)) return;
            try
            {
                // An error here, such as access denied or a drive not ready, ends in the message
                // box below before any child is added.
                DirectoryInfo[] directories = di.GetDirectories();

                foreach (DirectoryInfo directory in directories)
                {
                    // Hidden and system folders are left out, so OpenTreePath cannot open a path
                    // that passes through one.
                    bool isHiddenDirectory = (directory.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
                    bool isSystemDirectory = (directory.Attributes & FileAttributes.System) == FileAttributes.System;

                    if (!isHiddenDirectory && !isSystemDirectory)
                    {
                        item.Items.Add(GetItem(directory));
                    }
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("[ex29]: " + e.Message, "Exception", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); ;
            }
        }

        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem item = (TreeViewItem)((TreeView)sender).SelectedItem;
        }

        private void CreateList(string tPath)
        {
            // An empty path shows an empty list; the list is replaced only when it actually holds
            // items.
            if (tPath == null || tPath == "")
            {
                if (lstv_fileView.Items.Count > 0)
                    CurrentItems = new List<sdFILEINFO>();
            }
            else CurrentItems = FileSystemExplorerService.GetChildFiles(tPath, extFilter);
        }

        /// <summary>
        /// Walks one path segment per level, starting at nStart. Example: "D:\Data\Img" from 3
        /// finds "\" at 7, matches the child "Data", expands it, then continues from 8; no "\"
        /// remains, so "Img" is matched, expanded and selected. Headers are compared exactly,
        /// including case.
        /// </summary>
        private void OpenTreePath(TreeViewItem treVItem, string path, int nStart)
        {
            int nPos = 0;
            int x = 0;
            string tPathName = "";
            string tSubheader = "";
            TreeViewItem curItem = treVItem;
            nPos = path.IndexOf('\\', nStart);
            if (nPos != -1)
            {
                tPathName = path.Substring(nStart, nPos - nStart);
                for (x = 0; x < treVItem.Items.Count; x++)
                {
                    TreeViewItem subItem = treVItem.Items[x] as TreeViewItem;
                    tSubheader = subItem.Header.ToString();
                    if (tSubheader == tPathName)
                    {
                        // Expanding first makes item_Expanded load this node's folders before the
                        // recursive call looks among them.
                        subItem.IsExpanded = true;
                        OpenTreePath(subItem, path, nPos + 1);
                        break;
                    }
                }
            }
            else
            {
                tPathName = path.Substring(nStart);
                for (x = 0; x < treVItem.Items.Count; x++)
                {
                    TreeViewItem subItem = treVItem.Items[x] as TreeViewItem;
                    tSubheader = subItem.Header.ToString();
                    if (tSubheader == tPathName)
                    {
                        subItem.IsExpanded = true;
                        // Selecting the last segment raises TreV1SelectEventHandler, which fills
                        // the file list for that folder.
                        subItem.IsSelected = true;
                        break;
                    }
                }
            }
        }

        void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true closes the dialog, so the caller can read the selected
            // paths and SelectFolder.
            this.DialogResult = true;
        }

        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without a DialogResult lets ShowDialog return false to the caller.
            this.Close();
        }

        private void cmbx_FilesType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox tCmbx = sender as ComboBox;
            if (tCmbx == null) return;
            string selectedFilter = tCmbx.SelectedItem as string;
            // Example: "*.log" becomes ".log", which GetChildFiles compares with each file
            // extension; "*.*" is kept whole and matches every file.
            if (selectedFilter != "*.*") extFilter = selectedFilter.Substring(1);
            else extFilter = "*.*";
            CreateList(TreePath);

        }

        // show the selected item's name
        private void ListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            // With several files selected, SelectedFiles ends up holding the name of the last item
            // in SelectedItems.
            foreach (sdFILEINFO item in (sender as ListView).SelectedItems)
            {
                SelectedFiles = item.Name;
            }
        }
    }

    /// <summary>
    /// Static helpers that list a folder's files, a folder's subfolders or all drives; failures are
    /// written to the trace output and give an empty list.
    /// </summary>
    public class FileSystemExplorerService
    {
        /// <summary>
        /// Returns hidden and system files left out, and keeps only those whose extension equals
        /// typeFilter, ignoring case, unless typeFilter is "*.*". Every entry gets IconType.OTHERS.
        /// </summary>
        public static IList<sdFILEINFO> GetChildFiles(string directory, string typeFilter)
        {
            IList<FileInfo> filesArr;
            IList<sdFILEINFO> files = new List<sdFILEINFO>();
            try
            {
                // A missing or unreadable folder throws here, so the catch returns an empty list
                // and the previous list is replaced by it.
                filesArr = Directory.GetFiles(directory).Select(x => new FileInfo(x)).ToList<FileInfo>();
                foreach (FileInfo file in filesArr)
                {
                    bool isHiddenFile = (file.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
                    bool isSystemFile = (file.Attributes & FileAttributes.System) == FileAttributes.System;

                    if (!isHiddenFile && !isSystemFile)
                    {
                        if (typeFilter == "*.*" || file.Extension.ToLower() == typeFilter.ToLower())
                        {
                            sdFILEINFO curFile = new sdFILEINFO(file.Name, file.FullName, IconType.OTHERS);
                            files.Add(curFile);
                        }
                    }
                }
                return files.ToList();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
            return new List<sdFILEINFO>();
        }

        /// <summary>
        /// Unlike ExploreDirectories, this keeps hidden and system folders.
        /// </summary>
        public static IList<DirectoryInfo> GetChildDirectories(string directory)
        {
            try
            {
                return Directory.GetDirectories(directory).Select(x => new DirectoryInfo(x)).ToList();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
            return new List<DirectoryInfo>();
        }

        /// <summary>
        /// Returns drives of every type, without the Fixed and Removable filter that
        /// LoadDirectories applies.
        /// </summary>
        public static IList<DriveInfo> GetRootDirectories()
        {
            return DriveInfo.GetDrives().ToList();
        }
    }
}
