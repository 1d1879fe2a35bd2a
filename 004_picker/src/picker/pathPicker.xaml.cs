/*
 * A modal folder-picker window that fills a tree with fixed and removable drives and loads each
 * folder's visible subfolders when its node is first expanded. It rebuilds the selected node's
 * header chain into a path in SelectFolder. Skin colour, background colour and language come from
 * a machine-wide registry key at start-up, and they are read again whenever WMI reports a change
 * to those values. The new values reach the bindable Color, bgColor and Lang properties through
 * PropertyChanged. OK and the custom close image end the dialog with DialogResult true, while
 * Cancel clears the folder and closes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Documents;
using Microsoft.Win32;
using System.Resources;


namespace picker
{
    /// <summary>
    /// pathPicker.xaml 的互動邏輯
    /// </summary>
    public partial class pathPicker : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Integer copy of the skin colour, updated only together with Color when the registry
        /// value differs.
        /// </summary>
        private int skin_color = 0;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Colour id as a string, such as "0". The setter raises PropertyChanged only when the
        /// value really changes, so reading the same registry value again does not trigger
        /// rebinding.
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
       
        /// <summary>
        /// Background colour id, filled from the registry value named "Bg" or set to "1" when the
        /// key is absent.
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

        
       
        /// <summary>
        /// Language code such as "eng" or "cht", from the registry or from the system culture.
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
        /// <summary>
        /// The picked folder path that the caller reads after the dialog closes. It is set on every
        /// tree selection, for example "C:\Users\Docs", or "" when the top node is selected.
        /// </summary>
        public string SelectFolder
        {
            get { return select_folder; }
            set
            {
                if (select_folder != value)
                {
                    select_folder = value;
                    OnPropertyChanged("SelectFolder");
                }

            }
        }

        /// <summary>
        /// Replaced in the constructor by the code derived from the system culture, and used when
        /// the registry key is missing.
        /// </summary>
        private string DefLangId = "eng";//default language

        /// <summary>
        /// The getter creates an empty list on first read without raising a notification, while the
        /// setter always notifies, even when the same list is assigned again.
        /// </summary>
        public IList<DirInfo> CurrentItems
        {
            get
            {
                if (_currentItems == null)
                {
                    _currentItems = new List<DirInfo>();
                }

                return _currentItems;
            }
            set
            {
                _currentItems = value;
                OnPropertyChanged("CurrentItems");
            }
        }

        /// <summary>
        /// Same lazy-create and always-notify pattern as CurrentItems.
        /// </summary>
        public IList<DirectoryInfo> ChildDir
        {
            get
            {
                if (_child_dir == null)
                {
                    _child_dir = new List<DirectoryInfo>();
                }

                return _child_dir;
            }
            set
            {
                _child_dir = value;
                OnPropertyChanged("ChildDir");
            }
        }

        /// <summary>
        /// Copies nothing and checks for subscribers, because raising the event with no handlers
        /// attached would throw.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public pathPicker()
        {

            InitializeComponent();
            // The window is its own binding source, so XAML bindings to Color, bgColor, Lang and
            // SelectFolder resolve against these properties.
            this.DataContext = this;

            // This must run before RegGetValue("Lang"), because when the registry key is missing
            // Lang falls back to DefLangId.
            DefLangId = GetDefaultLangId();// get windows system language id

            
            // The first reads set the initial values, and the watchers below keep them current
            // afterwards.
            RegGetValue("Color");//skin color Id
            RegGetValue("Lang");//Language Id
            RegGetValue("bgColor");
            // Each watcher re-reads only its own value when it changes.
            mntColorChange();//watch skin color changes
            mntLangChange();//watch language changes
            mntBgColorChange();
            
            // TreeViewItem.Selected bubbles up, so this single handler on the tree covers every
            // node, including the nodes added later by lazy loading.
            treeV1.AddHandler(TreeViewItem.SelectedEvent, new RoutedEventHandler(TreV1SelectEventHandler));
            // Drives go under tri_Desktop, which is then expanded so that they show at once.
            LoadDirectories();
            tri_Desktop.IsExpanded = true;
        }

       

        /// <summary>
        /// Reads one named value (Color, Lang or bgColor) from the HKLM key and stores it in the
        /// matching property. If the key cannot be opened, it writes fixed defaults instead: Color
        /// "0", Lang from the system culture, bgColor "1". Any exception is only logged, so the
        /// property keeps its earlier value.
        /// </summary>
        private void RegGetValue(string vName)//get the skin color and language
        {
            RegistryKey rkey;
            rkey = Registry.LocalMachine;
            const string keyName = @"Software\Norrano\AppCenter";
            int iColor = 0;
            int iBgColor = 0;
            try
            {
                // OpenSubKey returns null when the key does not exist, which selects the defaults
                // branch below.
                rkey = rkey.OpenSubKey(keyName);

                if (rkey != null)
                {
                    switch (vName)
                    {
                        //update Color ID
                        case "Color":
                            // The value is cast to int, so a registry value of another type throws
                            // and is logged. Color and skin_color change only if the string form
                            // differs, for example a stored 2 against a current "0".
                            iColor = (int)rkey.GetValue("Color", 0);
                            if (Color != iColor.ToString())
                            {
                                skin_color = iColor;
                                Color = iColor.ToString();
                            }


                            break;
                        //update Language ID
                        case "Lang":
                            // A missing value gives "eng" here, not the culture-based DefLangId.
                            Lang = (string)rkey.GetValue("Lang", "eng");
                            break;
                        //update bgcolor
                        case "bgColor":
                            // The value is read from the registry value named "Bg", with 1 as its
                            // default.
                            iBgColor = (int)rkey.GetValue("Bg", 1);
                            if (bgColor != iBgColor.ToString()) bgColor = iBgColor.ToString();
                            break;
                        default:
                            break;
                    }


                }
                else
                {
                    // These are defaults for a machine where the key has never been written.
                    switch (vName)
                    {
                       //only first time for USB
                        case "Color":
                            Color = "0";
                            break;
                        //only first time for USB
                        case "Lang":
                            Lang = DefLangId;
                            break;
                        //only first time for USB
                        case "bgColor":
                            bgColor = "1";
                            break;
                        default:
                            break;
                    }
                
                }
            }
            catch (Exception ex)
            {
                // Failures are logged only and do not reach the caller.
                logfile.wrLog("[ex432]: Read Color or Lang fail, " + ex.Message, true);
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
        }

        //Get the Windows system language id
        public string GetDefaultLangId()
        {
            // The three-letter language name comes from CurrentCulture, but the Chinese variant is
            // taken from the UI culture's LCID.
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture;

            int uid = System.Globalization.CultureInfo.CurrentUICulture.LCID;
            // Example: a Chinese culture with UI LCID 1028, 3076, 4100 or 5124 gives "cht", while
            // 2052 or any other LCID gives "chs". Some codes are renamed, such as fas to "per",
            // deu to "ger" and jpn to "jap", and any language not listed gives "eng".
            if (ci.ThreeLetterISOLanguageName == "zho")
            {
                switch (uid)
                {
                    case 1028:
                    case 3076:
                    case 4100:
                    case 5124:
                        return "cht";
                    case 2052:
                    default:
                        return "chs";

                }
            }
            else if (ci.ThreeLetterISOLanguageName == "rus")
                return "rus";
            else if (ci.ThreeLetterISOLanguageName == "jpn")
                return "jap";
            else if (ci.ThreeLetterISOLanguageName == "kor")
                return "kor";
            else if (ci.ThreeLetterISOLanguageName == "spa")
                return "spa";
            else if (ci.ThreeLetterISOLanguageName == "fra")
                return "fra";
            else if (ci.ThreeLetterISOLanguageName == "swe")
                return "swe";
            else if (ci.ThreeLetterISOLanguageName == "por")
                return "por";
            else if (ci.ThreeLetterISOLanguageName == "vie")
                return "vie";
            else if (ci.ThreeLetterISOLanguageName == "tur")
                return "tur";
            else if (ci.ThreeLetterISOLanguageName == "pol")
                return "pol";
            else if (ci.ThreeLetterISOLanguageName == "tha")
                return "tha";
            else if (ci.ThreeLetterISOLanguageName == "fas")
                return "per";
            else if (ci.ThreeLetterISOLanguageName == "ara")
                return "ara";
            else if (ci.ThreeLetterISOLanguageName == "deu")
                return "ger";
            else if (ci.ThreeLetterISOLanguageName == "ind")
                return "ind";
            else if (ci.ThreeLetterISOLanguageName == "ita")
                return "ita";
            else
                return "eng"; 
        }

        //skin color ID change
        private void ColorChangedHandleEvent(object sender, EventArrivedEventArgs e)
        {
            // This runs on the WMI watcher's callback, not as part of a user action.
            RegGetValue("Color");
        }
        //Language ID change
        private void LangChangedHandleEvent(object sender, EventArrivedEventArgs e)
        {
            RegGetValue("Lang");
        }

        //backgroudcolor ID change
        private void bgColorChangedHandleEvent(object sender, EventArrivedEventArgs e)
        {
            RegGetValue("bgColor");
        }
        private void UpdateUI()
        {

        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // A press on the window background drags the whole window.
            DragMove();

        }


        #region Btn_Close

        /// <summary>
        /// Set by a press on the close image and cleared on leave, so a release closes the window
        /// only if the press began on the image.
        /// </summary>
        private bool bClosePressed = false;
        //mouse on
        private void img_Close_MouseEnter(object sender, MouseEventArgs e)
        {
            Image imgSender = sender as Image;
            Uri tmpUri;
            if (imgSender == null)
                return;


            // The hover shows a hand cursor together with the highlighted close image.
            this.Cursor = System.Windows.Input.Cursors.Hand;

            switch (imgSender.Name)
            {
                case "img_Close":

                    tmpUri = new Uri("pack://application:,,,/picker;component/Images/close_on.png", UriKind.Absolute);
                    imgSender.Source = new BitmapImage(tmpUri);
                    break;
                default:
                    break;
            }
        }

        //mouse leave
        private void img_Close_MouseLeave(object sender, MouseEventArgs e)
        {
            Image imgSender = sender as Image;

            if (imgSender == null)
                return;

            this.Cursor = System.Windows.Input.Cursors.Arrow;


            switch (imgSender.Name)
            {
                case "img_Close":
                    imgSender.Source = new BitmapImage(new Uri("pack://application:,,,/picker;component/Images/close_nor.png", UriKind.Absolute));
                    // A press that leaves the image no longer closes the window on a later release.
                    bClosePressed = false;
                    break;
                default:
                    break;
            }
        }

        //mouse left button down
        private void img_Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image imgSender = sender as Image;

            if (imgSender == null)
                return;


            switch (imgSender.Name)
            {
                case "img_Close":

                    // The pressed image stays until the release or until the mouse leaves.
                    imgSender.Source = new BitmapImage(new Uri("pack://application:,,,/picker;component/Images/close_dwn.png", UriKind.Absolute));
                    bClosePressed = true;
                    break;
                default:
                    break;
            }




            // Marking the press handled keeps it from bubbling on to ancestor handlers. Otherwise
            // a window-level DragMove could take the mouse and the release might never reach this
            // image.
            e.Handled = true;

        }

        //mouse up
        private void img_Close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Image imgSender = sender as Image;

            if (imgSender == null)
                return;


            switch (imgSender.Name)
            {
                case "img_Close":

                    // The close image ends the dialog like OK does, with DialogResult true and
                    // SelectFolder kept. Setting DialogResult closes a window shown with
                    // ShowDialog.
                    if (bClosePressed)
                        this.DialogResult = true;
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region mnt registry value change

        private void mntBgColorChange()
        {
            try
            {
                // WMI raises RegistryValueChangeEvent when this single value under HKLM changes.
                // Backslashes in KeyPath are doubled because WQL treats a backslash as an escape
                // inside quoted strings.
                WqlEventQuery query = new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
                 @"AND KeyPath = 'SOFTWARE\\NORRANO\\AppCenter' AND ValueName='Bg'");


                ManagementEventWatcher watcher = new ManagementEventWatcher(query);
                // Only the "Bg" value is re-read, through RegGetValue("bgColor").
                watcher.EventArrived += new
                 EventArrivedEventHandler(bgColorChangedHandleEvent);

                // Start listening for events
                watcher.Start();
                // Stopped and released when the window closes, so no event reaches a closed window.
                this.Closed += (s, a) => { watcher.Stop(); watcher.Dispose(); };

            }
            catch (Exception ex)
            {
                logfile.wrLog("[ex176]: " + ex.Message, true);
            }

        }

        private void mntColorChange()
        {
            try
            {
                // Same pattern as the Bg watcher, for the Color value.
                WqlEventQuery query = new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
                 @"AND KeyPath = 'SOFTWARE\\NORRANO\\AppCenter' AND ValueName='Color'");

                ManagementEventWatcher watcher = new ManagementEventWatcher(query);
                watcher.EventArrived += new
                 EventArrivedEventHandler(ColorChangedHandleEvent);

                // Start listening for events
                watcher.Start();
                // Stopped and released when the window closes, so no event reaches a closed window.
                this.Closed += (s, a) => { watcher.Stop(); watcher.Dispose(); };

            }
            catch (Exception ex)
            {
                logfile.wrLog("[ex1]: " + ex.Message, true);
            }

        }

        private void mntLangChange()
        {
            try
            {
                // Same pattern again, for the Lang value.
                WqlEventQuery query = new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
                 @"AND KeyPath = 'SOFTWARE\\NORRANO\\AppCenter' AND ValueName='Lang'");

                ManagementEventWatcher watcher = new ManagementEventWatcher(query);
                watcher.EventArrived += new
                 EventArrivedEventHandler(LangChangedHandleEvent);

                // Start listening for events
                watcher.Start();
                // Stopped and released when the window closes, so no event reaches a closed window.
                this.Closed += (s, a) => { watcher.Stop(); watcher.Dispose(); };
            }
            catch (Exception ex)
            {
                logfile.wrLog("[ex174]: " + ex.Message, true);
            }

        }
        #endregion


        #region TreeViewLoad
        private void LoadDirectories()
        {
            // Only fixed and removable drives are listed, so network, optical and other drive
            // types never appear in the tree.
            var drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                if (drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Removable)
                    tri_Desktop.Items.Add(GetItem(drive));
            }
        }

        private void AddDummy(TreeViewItem item)
        {
            // The placeholder child makes the node show an expander before its folders are read.
            // item_Expanded swaps it for the real subfolders.
            item.Items.Add(new DummyTreeViewItem());
        }

        private TreeViewItem GetItem(DriveInfo drive)
        {
            TreeViewItem item = new TreeViewItem
            {
                Header = drive.Name,
                DataContext = drive,
                Tag = drive
            };
            AddDummy(item);
            // A drive node loads its folders on first expansion, just like a folder node.
            item.Expanded += item_Expanded;
            return item;
        }

        private bool HasDummy(TreeViewItem item)
        {
            if (!item.HasItems) return false;
            // This finds any DummyTreeViewItem child, which means the node's subfolders have not
            // been read yet.
            var dummyItem = item.Items.OfType<TreeViewItem>().ToList().FindAll(delegate(TreeViewItem tvi) { return tvi is DummyTreeViewItem; });
            return dummyItem.Count > 0;
        }

        private void RemoveDummy(TreeViewItem item)
        {
            var dummyItems = item.Items.OfType<TreeViewItem>().ToList().FindAll(delegate(TreeViewItem tvi) { return tvi is DummyTreeViewItem; });
            foreach (TreeViewItem dummy in dummyItems)
            {
                item.Items.Remove(dummy);
            }
        }
        private TreeViewItem GetItem(DirectoryInfo directory)
        {
            TreeViewItem item = new TreeViewItem
            {
                Header = directory.Name,
                DataContext = directory,
                Tag = directory
            };
            AddDummy(item);
            item.Expanded += item_Expanded;
            return item;
        }
        /// <summary>
        /// File nodes get no placeholder and no Expanded handler, so they are never expandable.
        /// </summary>
        private TreeViewItem GetItem(FileInfo file)
        {
            TreeViewItem item = new TreeViewItem
            {
                Header = file.Name,
                DataContext = file,
                Tag = file
            };

            return item;
        }
        #endregion

        #region LstVLoad
        //Creat List view
      
        private void CreateList(ref ListView LstV, string TrePath, string FullPath)
        {
        }
        #endregion

        //save path string
        private void GetTreePath(TreeViewItem vItem, ref string TrePath, ref string FullPath)
        {
            string chkDrv = "";
            string chkTrePath = "";
            // Builds the path by walking parent headers upward and prepending each one. Example:
            // for "Docs" under "Users" under "C:\", the first pass gives "\Docs". The pass for
            // "Users" then sees that its parent "C:\" is a drive and prepends "Users" and "C:\",
            // giving "C:\Users\Docs". A selected drive node simply gives its own header, such as
            // "C:\".
            TreeViewItem tItem = vItem.Parent as TreeViewItem;
            if (tItem == null) return;

            chkTrePath = tItem.Header.ToString();
            if (chkTrePath.Contains(":\\"))
            {
                // Only the first three characters of the drive header are kept, which is the root
                // such as "C:\", and it supplies the separator.
                chkTrePath = chkTrePath.Substring(0, 3);
                TrePath = TrePath.Insert(0, vItem.Header.ToString());

                TrePath = TrePath.Insert(0, chkTrePath);
                FullPath = TrePath;
            }
            else
            {
                chkDrv = vItem.Header.ToString();
                TrePath = TrePath.Insert(0, chkDrv);

                // A separator goes before every folder name but not before a drive header, which
                // already ends in a backslash.
                if (!chkDrv.Contains(":\\")) TrePath = TrePath.Insert(0, "\\");

                FullPath = TrePath;
                // The walk stops once a drive header has been added.
                if (!chkDrv.Contains(":\\")) GetTreePath(tItem, ref TrePath, ref FullPath);
            }
        }

        //treeview expand
        private void item_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            // Subfolders load only on the first expansion, while the placeholder is still there.
            // Expanded also bubbles from child nodes to this handler on their ancestors, and this
            // check makes those calls do nothing.
            if (HasDummy(item))
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                RemoveDummy(item);
                ExploreDirectories(item);
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        //Event Handler, TreeView SelectItem
        private string treCurrentPath = "";
        private string TreePath = "";
        private void TreV1SelectEventHandler(object sender, RoutedEventArgs e)
        {
            // The node that was actually selected, not the tree that received the bubbled event.
            TreeViewItem tvItem = e.OriginalSource as TreeViewItem;
            DependencyObject parentitem = tvItem.Parent;
            string CurrentHeaderStr = tvItem.Header.ToString();


            // Both paths are reset to empty so the walk starts fresh for each selection.
            if (treCurrentPath.Length != 0)
                treCurrentPath = treCurrentPath.Remove(0);

            if (TreePath.Length != 0)
                TreePath = TreePath.Remove(0);

            //if get path is not in the root, must put string to the front
            if (parentitem is TreeViewItem)
            {
                // Only nodes inside another node get a path. The top node, whose parent is the
                // tree itself, leaves TreePath empty, so SelectFolder becomes "".
                GetTreePath(tvItem, ref TreePath, ref treCurrentPath);
            }

            if (TreePath != null)
                SelectFolder = TreePath;

        }

        //TreeView folder (only)
        private void ExploreDirectories(TreeViewItem item)
        {
            DirectoryInfo directory = null;

            // The Tag was set by GetItem and may hold a drive, a folder or a file. A file falls
            // back to its containing folder.
            if (item.Tag is DriveInfo)
            {
                directory = ((DriveInfo)item.Tag).RootDirectory;
            }
            else if (item.Tag is DirectoryInfo)
            {
                directory = (DirectoryInfo)item.Tag;
            }
            else if (item.Tag is System.IO.FileInfo)
            {
                directory = ((System.IO.FileInfo)item.Tag).Directory;
            }

            if (ReferenceEquals(directory, null))
                return;

            try
            {
                foreach (var subDirectory in directory.GetDirectories())
                {
                    var IsHidden = (subDirectory.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
                    var IsSystem = (subDirectory.Attributes & FileAttributes.System) == FileAttributes.System;

                    // Hidden and system folders are never added, which keeps such entries out of
                    // the tree.
                    if (!IsHidden && !IsSystem)
                    {
                        item.Items.Add(GetItem(subDirectory));
                    }

                }
            }
            catch (Exception e)
            {
                // Listing errors, such as a drive that is not ready or a folder that cannot be
                // read, are shown to the user. The node keeps any children that were already
                // added.
                MessageBox.Show("[ex41]: " + e.Message, "Exception", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }

        //Event used to get the selected item if changed
        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem trvItem = (TreeViewItem)((TreeView)sender).SelectedItem;
        }


        #region variable Define

        private IList<DirInfo> _currentItems;
        private IList<DirectoryInfo> _child_dir;
        string _color = "0";
        string _bgcolor = "0";

        string _lang = "eng";
        /// <summary>
        /// Starts as null and is set on each selection through SelectFolder.
        /// </summary>
        string select_folder = null;    // folder path

        private LogFile logfile = new LogFile();

        #endregion


        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Ends the dialog with the current SelectFolder value.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
          
            // The field is cleared without the property setter, so no PropertyChanged is raised.
            // Close() without a DialogResult makes ShowDialog return false.
            this.select_folder = null;
            Close();
        }




    }

}
