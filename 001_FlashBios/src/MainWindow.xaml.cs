/*
 * Hosts the main window of a BIOS tool: a list box of tool entries and a frame that shows the page
 * of the selected entry. At construction it loads the language resources and starts a WMI registry
 * watcher for language changes. It then loads skin assemblies from the Skin folder, applies the
 * current skin's resource dictionaries and window icon, starts a second WMI watcher for skin
 * changes, and builds the tool list. The tool list `m_ToolMetas` is shared by every skin method:
 * the first call fills it, and later calls only swap image paths on the existing items. Skin
 * events arrive on a WMI thread and are passed to the UI thread through the Dispatcher, while
 * `SkinColor` filters out repeated events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Xml.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Microsoft.Win32;

using fblib;

using System.Diagnostics;
using ctrllib;
namespace FlashBios
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    /// 
    public partial class MainWindow : CustomChromeWindow
    {
        /// <summary>
        /// Assembly names for the skins. `RetrieveSkinNameFromRegistry` maps registry codes to the
        /// blue, orange, green and red names, and `STR_DEFAULT_SKIN` holds the same text as
        /// `STR_BLUE_SKIN`.
        /// </summary>
        private const string STR_DEFAULT_SKIN = "BlueSkin";
        private const string STR_ORANGE_SKIN = "OrangeSkin";
        private const string STR_RED_SKIN = "RedSkin";
        private const string STR_BLUE_SKIN = "BlueSkin";
        private const string STR_GREEN_SKIN = "GreenSkin";

        /// <summary>
        /// Items bound to `_featureListBox` through its DataContext. The first
        /// `ChangeToolChainFor*` call fills it, and later calls change the existing `ToolMeta`
        /// objects in place, so one instance is bound for the life of the window.
        /// </summary>
        private ToolMetaCollection m_ToolMetas = new ToolMetaCollection();
        /// <summary>
        /// Skin assemblies loaded by `InitSkinLibrary`. `ChangeSkin` searches them by assembly
        /// simple name.
        /// </summary>
        private List<Assembly> m_themes=null;
        /// <summary>
        /// Language watcher, created once by `InitCultureNotification` and stopped in
        /// `Dispatcher_ShutdownStarted`.
        /// </summary>
        private ManagementEventWatcher m_cultureWatcher = null;
        /// <summary>
        /// Skin watcher, created once by `InitSkinNotification` and stopped in
        /// `MainWindow_Closing`.
        /// </summary>
        private ManagementEventWatcher m_skinWatcher = null;
        /// <summary>
        /// The skin last applied. The WMI handler compares each event against it and drops events
        /// that repeat it.
        /// </summary>
        private GuiSkinColor m_skinColor;

        /// <summary>
        /// Matches the signatures of `ChangeSkin(GuiSkinColor)`, `ChangeToolChainSkin` and
        /// `ChangeWindowIcon`, so each can be wrapped and passed to `Dispatcher.Invoke` with the
        /// colour as its argument.
        /// </summary>
        delegate void OnChangeToolChainSkin(GuiSkinColor newSkinColor);

        public MainWindow()
        {
            // Must come first: the later steps use `_featureListBox` and the window's resources,
            // which the XAML creates.
            InitializeComponent();
            this.Loaded += MainWindow_Loaded;
            this.Unloaded += MainWindow_Unloaded;
            this.Closing += MainWindow_Closing;
            this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;

            // Loads the strings for the current language before any watcher starts.
            // `MainWindow_Loaded` loads them a second time.
            LoadLanguageResource();
            InitCultureNotification();

            // Blue is only the starting value. `gsi.GetColor` overwrites it with the stored skin.
            GuiSkinColor currSkinColor = GuiSkinColor.BlueSkin;
            GuiSkinInfo gsi = new GuiSkinInfo();

            // Must run before `ChangeSkin`, because `ChangeSkin` looks the skin up in `m_themes`.
            // With an empty list the lookup finds nothing and the resources stay as the XAML left
            // them.
            InitSkinLibrary();
            gsi.GetColor(out currSkinColor);
            // Stored so the change handler compares a registry event with the skin in use.
            this.SkinColor = currSkinColor;
            ChangeSkin(currSkinColor);
            ChangeWindowIcon(currSkinColor);

            // The watcher starts only after the first skin is applied. An event for the same
            // colour is therefore dropped by the `SkinColor` comparison.
            InitSkinNotification();
            // `m_ToolMetas` is still empty here, so this call takes the build branch and sets the
            // list box DataContext.
            InitToolChain(currSkinColor);
        }

        /// <summary>
        /// Plain backing-field accessor. It is written both on the UI thread (constructor) and on
        /// the WMI event thread (`HandleSkinChangeEvent`).
        /// </summary>
        public GuiSkinColor SkinColor
        {
            get
            {
                return m_skinColor;
            }
            set
            {
                m_skinColor = value;
            }
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // `ProjectName.FlashBios` is handed to the `CustomChromeWindow` base.
            this.ApplicationName = ProjectName.FlashBios;

            // Second language load, after the window has loaded. The language read at this moment
            // wins over the one read in the constructor.
            LoadLanguageResource();
        }

        void MainWindow_Unloaded(Object sender, EventArgs e)
        {
        }


        void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops only the skin watcher. The language watcher is stopped separately, when the
            // Dispatcher begins shutting down.
            DestroySkinNotification();
        }

        private void InitToolChain(GuiSkinColor newSkinColor)
        {
            // Thin wrapper. Because the list is empty at construction, this reaches the build
            // branch of the chosen skin method.
            ChangeToolChainSkin(newSkinColor);
        }

        /// <summary>
        /// Picks the per-colour list updater. Any value not listed, like BlueSkin, falls through to
        /// the blue images, which matches the default in `ChangeWindowIcon`.
        /// </summary>
        private void ChangeToolChainSkin(GuiSkinColor newSkinColor)
        {
            switch (newSkinColor)
            {
                case GuiSkinColor.GreenSkin:
                    ChangeToolChainForGreenSkin();
                    break;

                case GuiSkinColor.OrangeSkin:
                    ChangeToolChainForOrangeSkin();
                    break;

                case GuiSkinColor.RedSkin:
                    ChangeToolChainForRedSkin();
                    break;

                case GuiSkinColor.BlueSkin:
                default:
                    ChangeToolChainForBlueSkin();
                    break;
            }
        }

        /// <summary>
        /// Works in two modes. With existing items it repaints: only `ActiveImage` and `HoverImage`
        /// change to the orange files, while `NormalImage`, `Title` and `MetaFile` stay as they
        /// were. With an empty list it builds the entries in a fixed order: BIOS Information,
        /// Update from Server, Update from file, Save to file, then Face-Wizard unless the board is
        /// 9-series.
        /// </summary>
        private void ChangeToolChainForOrangeSkin()
        {
            if (m_ToolMetas.Count > 0)
            {
                foreach (ToolMeta tool in m_ToolMetas)
                {
                    // Titles are matched by exact, case-sensitive text. They must stay identical
                    // to the titles assigned in the build branch below, or that item keeps its old
                    // images.
                    if (tool.Title == "BIOS Information")
                    {
                        tool.ActiveImage = "Images\\BI_Orange_Pressed.jpg";
                        tool.HoverImage = "Images\\BI_Orange_Hover.jpg";
                    }
                    else if (tool.Title == "Update from Server")
                    {
                        tool.ActiveImage = "Images\\US_Orange_Pressed.jpg";
                        tool.HoverImage = "Images\\US_Orange_Hover.jpg";
                    }
                    else if (tool.Title == "Update from file")
                    {
                        tool.ActiveImage = "Images\\UF_Orange_Pressed.jpg";
                        tool.HoverImage = "Images\\UF_Orange_Hover.jpg";
                    }

                    else if (tool.Title == "Save to file")
                    {
                        tool.ActiveImage = "Images\\SF_Orange_Pressed.jpg";
                        tool.HoverImage = "Images\\SF_Orange_Hover.jpg";
                    }

                    else if ((tool.Title == "Face-Wizard") && (!Is9SeriesMotherBoard()))
                    {
                        tool.ActiveImage = "Images\\FW_Orange_Pressed.jpg";
                        tool.HoverImage = "Images\\FW_Orange_Hover.jpg";
                    }
                }

                // Rebuilds the list box's item views so the new image paths are read again from
                // the changed items.
                _featureListBox.Items.Refresh();

                // Returning here keeps the existing items. Falling through to the build branch
                // would append a second set of entries.
                return;
            }

            {
                // Each entry sits in its own brace block, so the same local pattern repeats
                // without name clashes.
                ToolMeta biosInfo = new ToolMeta();
                biosInfo.Title = "BIOS Information";
                biosInfo.MetaFile = "BiosInfoWindow.xaml";
                biosInfo.NormalImage = "Images\\BI_Normal.jpg";
                biosInfo.ActiveImage = "Images\\BI_Orange_Pressed.jpg";
                biosInfo.HoverImage = "Images\\BI_Orange_Hover.jpg";
                // Only BIOS Information opts out of the unsaved-changes check. `Frame_Navigating`
                // reads this flag by matching the frame's current source against `MetaFile`.
                biosInfo.CheckUnsavedChanges = false;
                m_ToolMetas.Add(biosInfo);
            }
            {
                ToolMeta updateServer = new ToolMeta();
                updateServer.Title = "Update from Server";
                updateServer.MetaFile = "UpdateServerWindow.xaml";
                updateServer.NormalImage = "Images\\US_Normal.jpg";
                updateServer.ActiveImage = "Images\\US_Orange_Pressed.jpg";
                updateServer.HoverImage = "Images\\US_Orange_Hover.jpg";
                updateServer.CheckUnsavedChanges = true;
                m_ToolMetas.Add(updateServer);
            }
            {
                ToolMeta updateFile = new ToolMeta();
                updateFile.Title = "Update from file";
                updateFile.MetaFile = "UpdateFileWindow.xaml";
                updateFile.NormalImage = "Images\\UF_Normal.jpg";
                updateFile.ActiveImage = "Images\\UF_Orange_Pressed.jpg";
                updateFile.HoverImage = "Images\\UF_Orange_Hover.jpg";
                updateFile.CheckUnsavedChanges = true;
                m_ToolMetas.Add(updateFile);
            }
            {
                ToolMeta saveFile = new ToolMeta();
                saveFile.Title = "Save to file";
                saveFile.MetaFile = "SaveFileWindow.xaml";
                saveFile.NormalImage = "Images\\SF_Normal.jpg";
                saveFile.ActiveImage = "Images\\SF_Orange_Pressed.jpg";
                saveFile.HoverImage = "Images\\SF_Orange_Hover.jpg";
                saveFile.CheckUnsavedChanges = true;
                m_ToolMetas.Add(saveFile);
            }
            // Face-Wizard is added only on boards where `FlashMgr` reports not 9-series, so the
            // list holds four or five entries.
            if (!Is9SeriesMotherBoard())
            {
                ToolMeta faceWizard = new ToolMeta();
                faceWizard.Title = "Face-Wizard";
                faceWizard.MetaFile = "FaceWizardWindow.xaml";
                faceWizard.NormalImage = "Images\\FW_Normal.jpg";
                faceWizard.ActiveImage = "Images\\FW_Orange_Pressed.jpg";
                faceWizard.HoverImage = "Images\\FW_Orange_Hover.jpg";
                faceWizard.CheckUnsavedChanges = true;
                m_ToolMetas.Add(faceWizard);
            }
           
            // Set only on the build path. Later repaints change the same collection, so the
            // binding does not need to be reset.
            _featureListBox.DataContext = m_ToolMetas;
        }

        /// <summary>
        /// Same two-mode logic as the orange version, using the `_Red_` pressed and hover files.
        /// Titles and the order of entries must match the other colour methods.
        /// </summary>
        private void ChangeToolChainForRedSkin()
        {
            if (m_ToolMetas.Count > 0)
            {
                foreach (ToolMeta tool in m_ToolMetas)
                {
                    if (tool.Title == "BIOS Information")
                    {
                        tool.ActiveImage = "Images\\BI_Red_Pressed.jpg";
                        tool.HoverImage = "Images\\BI_Red_Hover.jpg";
                    }
                    else if (tool.Title == "Update from Server")
                    {
                        tool.ActiveImage = "Images\\US_Red_Pressed.jpg";
                        tool.HoverImage = "Images\\US_Red_Hover.jpg";
                    }
                    else if (tool.Title == "Update from file")
                    {
                        tool.ActiveImage = "Images\\UF_Red_Pressed.jpg";
                        tool.HoverImage = "Images\\UF_Red_Hover.jpg";
                    }

                    else if (tool.Title == "Save to file")
                    {
                        tool.ActiveImage = "Images\\SF_Red_Pressed.jpg";
                        tool.HoverImage = "Images\\SF_Red_Hover.jpg";
                    }

                    else if ((tool.Title == "Face-Wizard") && (!Is9SeriesMotherBoard()))
                    {
                        tool.ActiveImage = "Images\\FW_Red_Pressed.jpg";
                        tool.HoverImage = "Images\\FW_Red_Hover.jpg";
                    }
                }

                // Needed for the repainted paths to show, as in the orange branch.
                _featureListBox.Items.Refresh();

                return;
            }

            {
                ToolMeta biosInfo = new ToolMeta();
                biosInfo.Title = "BIOS Information";
                biosInfo.MetaFile = "BiosInfoWindow.xaml";
                biosInfo.NormalImage = "Images\\BI_Normal.jpg";
                biosInfo.ActiveImage = "Images\\BI_Red_Pressed.jpg";
                biosInfo.HoverImage = "Images\\BI_Red_Hover.jpg";
                biosInfo.CheckUnsavedChanges = false;
                m_ToolMetas.Add(biosInfo);
            }
            {
                ToolMeta updateServer = new ToolMeta();
                updateServer.Title = "Update from Server";
                updateServer.MetaFile = "UpdateServerWindow.xaml";
                updateServer.NormalImage = "Images\\US_Normal.jpg";
                updateServer.ActiveImage = "Images\\US_Red_Pressed.jpg";
                updateServer.HoverImage = "Images\\US_Red_Hover.jpg";
                updateServer.CheckUnsavedChanges = true;
                m_ToolMetas.Add(updateServer);
            }
            {
                ToolMeta updateFile = new ToolMeta();
                updateFile.Title = "Update from file";
                updateFile.MetaFile = "UpdateFileWindow.xaml";
                updateFile.NormalImage = "Images\\UF_Normal.jpg";
                updateFile.ActiveImage = "Images\\UF_Red_Pressed.jpg";
                updateFile.HoverImage = "Images\\UF_Red_Hover.jpg";
                updateFile.CheckUnsavedChanges = true;
                m_ToolMetas.Add(updateFile);
            }
            {
                ToolMeta saveFile = new ToolMeta();
                saveFile.Title = "Save to file";
                saveFile.MetaFile = "SaveFileWindow.xaml";
                saveFile.NormalImage = "Images\\SF_Normal.jpg";
                saveFile.ActiveImage = "Images\\SF_Red_Pressed.jpg";
                saveFile.HoverImage = "Images\\SF_Red_Hover.jpg";
                saveFile.CheckUnsavedChanges = true;
                m_ToolMetas.Add(saveFile);
            }
            if (!Is9SeriesMotherBoard())
            {
                ToolMeta faceWizard = new ToolMeta();
                faceWizard.Title = "Face-Wizard";
                faceWizard.MetaFile = "FaceWizardWindow.xaml";
                faceWizard.NormalImage = "Images\\FW_Normal.jpg";
                faceWizard.ActiveImage = "Images\\FW_Red_Pressed.jpg";
                faceWizard.HoverImage = "Images\\FW_Red_Hover.jpg";
                faceWizard.CheckUnsavedChanges = true;
                m_ToolMetas.Add(faceWizard);
            }

            // Binds the newly filled collection. This is reached only when the list was empty on
            // entry.
            _featureListBox.DataContext = m_ToolMetas;
        }

        /// <summary>
        /// Blue variant of the two-mode updater. It also serves as the fallback for any unknown
        /// colour in `ChangeToolChainSkin`.
        /// </summary>
        private void ChangeToolChainForBlueSkin()
        {
            if (m_ToolMetas.Count > 0)
            {
                foreach (ToolMeta tool in m_ToolMetas)
                {
                    if (tool.Title == "BIOS Information")
                    {
                        tool.ActiveImage = "Images\\BI_Blue_Pressed.jpg";
                        tool.HoverImage = "Images\\BI_Blue_Hover.jpg";
                    }
                    else if (tool.Title == "Update from Server")
                    {
                        tool.ActiveImage = "Images\\US_Blue_Pressed.jpg";
                        tool.HoverImage = "Images\\US_Blue_Hover.jpg";
                    }
                    else if (tool.Title == "Update from file")
                    {
                        tool.ActiveImage = "Images\\UF_Blue_Pressed.jpg";
                        tool.HoverImage = "Images\\UF_Blue_Hover.jpg";
                    }

                    else if (tool.Title == "Save to file")
                    {
                        tool.ActiveImage = "Images\\SF_Blue_Pressed.jpg";
                        tool.HoverImage = "Images\\SF_Blue_Hover.jpg";
                    }

                    else if ((tool.Title == "Face-Wizard") && (!Is9SeriesMotherBoard()))
                    {
                        tool.ActiveImage = "Images\\FW_Blue_Pressed.jpg";
                        tool.HoverImage = "Images\\FW_Blue_Hover.jpg";
                    }
                }

                _featureListBox.Items.Refresh();

                // Keeps the existing entries instead of appending new ones.
                return;
            }

            {
                ToolMeta biosInfo = new ToolMeta();
                biosInfo.Title = "BIOS Information";
                biosInfo.MetaFile = "BiosInfoWindow.xaml";
                biosInfo.NormalImage = "Images\\BI_Normal.jpg";
                biosInfo.ActiveImage = "Images\\BI_Blue_Pressed.jpg";
                biosInfo.HoverImage = "Images\\BI_Blue_Hover.jpg";
                biosInfo.CheckUnsavedChanges = false;
                m_ToolMetas.Add(biosInfo);
            }
            {
                ToolMeta updateServer = new ToolMeta();
                updateServer.Title = "Update from Server";
                updateServer.MetaFile = "UpdateServerWindow.xaml";
                updateServer.NormalImage = "Images\\US_Normal.jpg";
                updateServer.ActiveImage = "Images\\US_Blue_Pressed.jpg";
                updateServer.HoverImage = "Images\\US_Blue_Hover.jpg";
                updateServer.CheckUnsavedChanges = true;
                m_ToolMetas.Add(updateServer);
            }
            {
                ToolMeta updateFile = new ToolMeta();
                updateFile.Title = "Update from file";
                updateFile.MetaFile = "UpdateFileWindow.xaml";
                updateFile.NormalImage = "Images\\UF_Normal.jpg";
                updateFile.ActiveImage = "Images\\UF_Blue_Pressed.jpg";
                updateFile.HoverImage = "Images\\UF_Blue_Hover.jpg";
                updateFile.CheckUnsavedChanges = true;
                m_ToolMetas.Add(updateFile);
            }
            {
                ToolMeta saveFile = new ToolMeta();
                saveFile.Title = "Save to file";
                saveFile.MetaFile = "SaveFileWindow.xaml";
                saveFile.NormalImage = "Images\\SF_Normal.jpg";
                saveFile.ActiveImage = "Images\\SF_Blue_Pressed.jpg";
                saveFile.HoverImage = "Images\\SF_Blue_Hover.jpg";
                saveFile.CheckUnsavedChanges = true;
                m_ToolMetas.Add(saveFile);
            }
            if (!Is9SeriesMotherBoard())
            {
                ToolMeta faceWizard = new ToolMeta();
                faceWizard.Title = "Face-Wizard";
                faceWizard.MetaFile = "FaceWizardWindow.xaml";
                faceWizard.NormalImage = "Images\\FW_Normal.jpg";
                faceWizard.ActiveImage = "Images\\FW_Blue_Pressed.jpg";
                faceWizard.HoverImage = "Images\\FW_Blue_Hover.jpg";
                faceWizard.CheckUnsavedChanges = true;
                m_ToolMetas.Add(faceWizard);
            }

            // Binds the newly filled collection to the list box.
            _featureListBox.DataContext = m_ToolMetas;
        }

        /// <summary>
        /// Green variant of the same updater: it repaints existing entries or builds them with the
        /// `_Green_` image files.
        /// </summary>
        private void ChangeToolChainForGreenSkin()
        {
            if (m_ToolMetas.Count > 0)
            {
                foreach (ToolMeta tool in m_ToolMetas)
                {
                    if (tool.Title == "BIOS Information")
                    {
                        tool.ActiveImage = "Images\\BI_Green_Pressed.jpg";
                        tool.HoverImage = "Images\\BI_Green_Hover.jpg";
                    }
                    else if (tool.Title == "Update from Server")
                    {
                        tool.ActiveImage = "Images\\US_Green_Pressed.jpg";
                        tool.HoverImage = "Images\\US_Green_Hover.jpg";
                    }
                    else if (tool.Title == "Update from file")
                    {
                        tool.ActiveImage = "Images\\UF_Green_Pressed.jpg";
                        tool.HoverImage = "Images\\UF_Green_Hover.jpg";
                    }
                                        
                    else if (tool.Title == "Save to file")
                    {
                        tool.ActiveImage = "Images\\SF_Green_Pressed.jpg";
                        tool.HoverImage = "Images\\SF_Green_Hover.jpg";
                    }

                    else if ((tool.Title == "Face-Wizard") && (!Is9SeriesMotherBoard()))
                    {
                        tool.ActiveImage = "Images\\FW_Green_Pressed.jpg";
                        tool.HoverImage = "Images\\FW_Green_Hover.jpg";
                    }
                }
                
                _featureListBox.Items.Refresh();
                
                // Stops here so the list is not built a second time.
                return;
            }

            {
                ToolMeta biosInfo = new ToolMeta();
                biosInfo.Title = "BIOS Information";
                biosInfo.MetaFile = "BiosInfoWindow.xaml";
                biosInfo.NormalImage = "Images\\BI_Normal.jpg";
                biosInfo.ActiveImage = "Images\\BI_Green_Pressed.jpg";
                biosInfo.HoverImage = "Images\\BI_Green_Hover.jpg";
                biosInfo.CheckUnsavedChanges = false;
                m_ToolMetas.Add(biosInfo);
            }
            {
                ToolMeta updateServer = new ToolMeta();
                updateServer.Title = "Update from Server";
                updateServer.MetaFile = "UpdateServerWindow.xaml";
                updateServer.NormalImage = "Images\\US_Normal.jpg";
                updateServer.ActiveImage = "Images\\US_Green_Pressed.jpg";
                updateServer.HoverImage = "Images\\US_Green_Hover.jpg";
                updateServer.CheckUnsavedChanges = true;
                m_ToolMetas.Add(updateServer);
            }
            {
                ToolMeta updateFile = new ToolMeta();
                updateFile.Title = "Update from file";
                updateFile.MetaFile = "UpdateFileWindow.xaml";
                updateFile.NormalImage = "Images\\UF_Normal.jpg";
                updateFile.ActiveImage = "Images\\UF_Green_Pressed.jpg";
                updateFile.HoverImage = "Images\\UF_Green_Hover.jpg";
                updateFile.CheckUnsavedChanges = true;
                m_ToolMetas.Add(updateFile);
            }
            {
                ToolMeta saveFile = new ToolMeta();
                saveFile.Title = "Save to file";
                saveFile.MetaFile = "SaveFileWindow.xaml";
                saveFile.NormalImage = "Images\\SF_Normal.jpg";
                saveFile.ActiveImage = "Images\\SF_Green_Pressed.jpg";
                saveFile.HoverImage = "Images\\SF_Green_Hover.jpg";
                saveFile.CheckUnsavedChanges = true;
                m_ToolMetas.Add(saveFile);
            }
            if (!Is9SeriesMotherBoard())
            {
                ToolMeta faceWizard = new ToolMeta();
                faceWizard.Title = "Face-Wizard";
                faceWizard.MetaFile = "FaceWizardWindow.xaml";
                faceWizard.NormalImage = "Images\\FW_Normal.jpg";
                faceWizard.ActiveImage = "Images\\FW_Green_Pressed.jpg";
                faceWizard.HoverImage = "Images\\FW_Green_Hover.jpg";
                faceWizard.CheckUnsavedChanges = true;
                m_ToolMetas.Add(faceWizard);
            }

            // Binds the newly filled collection to the list box.
            _featureListBox.DataContext = m_ToolMetas;
        }

        /// <summary>
        /// Builds the entries with colour-neutral image names and never assigns
        /// `CheckUnsavedChanges`. Unlike the `ChangeToolChainFor*` methods, it does not test
        /// `m_ToolMetas.Count`, so each call appends another full set.
        /// </summary>
        private void InitToolChain()
        {
            ToolMeta biosInfo = new ToolMeta();
            biosInfo.Title = "BIOS Information";
            biosInfo.MetaFile = "BiosInfoWindow.xaml";
            biosInfo.NormalImage = "Images\\BI_Normal.jpg";
            biosInfo.ActiveImage = "Images\\BI_Pressed.jpg";
            biosInfo.HoverImage = "Images\\BI_Hover.jpg";
            m_ToolMetas.Add(biosInfo);

            ToolMeta updateServer = new ToolMeta();
            updateServer.Title = "Update from Server";
            updateServer.MetaFile = "UpdateServerWindow.xaml";
            updateServer.NormalImage = "Images\\US_Normal.jpg";
            updateServer.ActiveImage = "Images\\US_Pressed.jpg";
            updateServer.HoverImage = "Images\\US_Hover.jpg";
            m_ToolMetas.Add(updateServer);

            ToolMeta updateFile = new ToolMeta();
            updateFile.Title = "Update from file";
            updateFile.MetaFile = "UpdateFileWindow.xaml";
            updateFile.NormalImage = "Images\\UF_Normal.jpg";
            updateFile.ActiveImage = "Images\\UF_Pressed.jpg";
            updateFile.HoverImage = "Images\\UF_Hover.jpg";
            m_ToolMetas.Add(updateFile);

            ToolMeta saveFile = new ToolMeta();
            saveFile.Title = "Save to file";
            saveFile.MetaFile = "SaveFileWindow.xaml";
            saveFile.NormalImage = "Images\\SF_Normal.jpg";
            saveFile.ActiveImage = "Images\\SF_Pressed.jpg";
            saveFile.HoverImage = "Images\\SF_Hover.jpg";
            m_ToolMetas.Add(saveFile);

            if (!Is9SeriesMotherBoard())
            {
                ToolMeta faceWizard = new ToolMeta();
                faceWizard.Title = "Face-Wizard";
                faceWizard.MetaFile = "FaceWizardWindow.xaml";
                faceWizard.NormalImage = "Images\\FW_Normal.jpg";
                faceWizard.ActiveImage = "Images\\FW_Pressed.jpg";
                faceWizard.HoverImage = "Images\\FW_Hover.jpg";
                m_ToolMetas.Add(faceWizard);
            }


            _featureListBox.DataContext = m_ToolMetas;
        }

        /// <summary>
        /// Rebuilds `m_themes` from every `.dll` in the application's `Skin` subfolder. An assembly
        /// that fails to load is skipped without notice. The match uses `EndsWith(".dll")`, which
        /// is case-sensitive, so a file ending in `.DLL` is not loaded.
        /// </summary>
        private void InitSkinLibrary()
        {
            if (m_themes == null)
            {
                m_themes = new List<Assembly> {
                };
            }
            // Clearing first keeps a repeated call from holding the same assembly twice. A
            // duplicate would make `SingleOrDefault` in `ChangeSkin` throw.
            if (m_themes.Count > 0)
            {
                m_themes.Clear();
            }

            string currPath = String.Empty;

            GetCurrentPath(out currPath);
            // `AppDomain.BaseDirectory` normally ends with a separator, so this yields
            // `<base>\Skin\`.
            currPath += "Skin\\";

            DirectoryInfo di = new DirectoryInfo(currPath);
            foreach (FileInfo file in di.GetFiles())
            {
                if (file.FullName.EndsWith(".dll"))
                {
                    try
                    {
                        // `Assembly.LoadFile` loads by full path.
                        m_themes.Add(Assembly.LoadFile(file.FullName));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Resets the resources and icon to the blue skin.
        /// </summary>
        private void ChangeSkin()
        {
            ChangeSkin(GuiSkinColor.BlueSkin);
            ChangeWindowIcon(GuiSkinColor.BlueSkin);
        }

        /// <summary>
        /// Turns the colour into a name through `GuiSkinInfo`, then finds the loaded assembly whose
        /// simple name equals it exactly. `SingleOrDefault` returns null when nothing matches, and
        /// throws if two loaded assemblies share the name. With a match, every `ResourceDictionary`
        /// subclass in that assembly is created through its parameterless constructor and merged
        /// into the application resources, in the order `GetTypes` returns them. Among merged
        /// dictionaries the last one added wins for a duplicate key.
        /// </summary>
        private void ChangeSkin(GuiSkinColor skinColor)
        {
            string skinName = String.Empty;
            GuiSkinInfo gsi = new GuiSkinInfo();

            gsi.GetColorName(skinColor, out skinName);

            var skin = from p in m_themes where p.GetName().Name.Equals(skinName) select p;
            Assembly themeInfo = skin.SingleOrDefault();
            // With no matching assembly, the current merged dictionaries are left untouched, so
            // the previous skin stays in effect.
            if (themeInfo != null)
            {
                (App.Current as App).Resources.MergedDictionaries.Clear();
                foreach (Type type in themeInfo.GetTypes())
                {
                    // Writes every type name to the trace output, including types that are not
                    // dictionaries.
                    Trace.WriteLine(type.FullName);
                    if (type.IsSubclassOf(typeof(ResourceDictionary)) == true)
                    {
                        ConstructorInfo ci = type.GetConstructor(Type.EmptyTypes);
                        ResourceDictionary instance = (ResourceDictionary)ci.Invoke(new object[] { });
                        (App.Current as App).Resources.MergedDictionaries.Add(instance);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses one of four embedded icons by pack URI. An unlisted colour gets the blue icon,
        /// matching `ChangeToolChainSkin`.
        /// </summary>
        void ChangeWindowIcon(GuiSkinColor skinColor)
        {
            Uri iconUri = null;
            switch (skinColor)
            {
                case GuiSkinColor.GreenSkin:
                    iconUri = new Uri("pack://application:,,,/FlashBios;component/Images/WindowIcon_Green.ico", UriKind.RelativeOrAbsolute);
                    break;

                case GuiSkinColor.OrangeSkin:
                    iconUri = new Uri("pack://application:,,,/FlashBios;component/Images/WindowIcon_Orange.ico", UriKind.RelativeOrAbsolute);
                    break;

                case GuiSkinColor.RedSkin:
                    iconUri = new Uri("pack://application:,,,/FlashBios;component/Images/WindowIcon_Red.ico", UriKind.RelativeOrAbsolute);
                    break;

                case GuiSkinColor.BlueSkin:
                default:
                    iconUri = new Uri("pack://application:,,,/FlashBios;component/Images/WindowIcon_Blue.ico", UriKind.RelativeOrAbsolute);
                    break;
            }

            // Decodes the icon from the application's embedded resources and sets it as the window
            // icon.
            this.Icon = BitmapFrame.Create(iconUri);
        }

        /// <summary>
        /// Starts watching the registry key that holds the skin colour. It returns early if a
        /// watcher already exists, or if the key is absent, in which case the window gets no live
        /// skin updates. A `ManagementException` from building or starting the watcher is
        /// swallowed.
        /// </summary>
        private void InitSkinNotification()
        {
            if (m_skinWatcher != null)
            {
                return;
            }

            try
            {
                String queryString = String.Empty;
                GuiSkinInfo gsi = new GuiSkinInfo();
                
                if (gsi.IsRegisterKeyExist() == false)
                {
                    return;
                }

                // The WQL text comes from `GuiSkinInfo` and describes a registry change event for
                // its key path.
                gsi.GetWqlSyntaxForRegisterKeyPath(out queryString);

                WqlEventQuery query = new WqlEventQuery(queryString);

                m_skinWatcher = new ManagementEventWatcher(query);

                // Writes only to the console. It has no effect on the GUI.
                Console.WriteLine("Waiting for an event...");

                // `HandleSkinChangeEvent` runs on a WMI thread, not the UI thread.
                m_skinWatcher.EventArrived += new EventArrivedEventHandler(HandleSkinChangeEvent);

                // Start listening for events
                m_skinWatcher.Start();
            }
            catch (ManagementException)
            {
            }
        }

        /// <summary>
        /// Stops event delivery if a watcher was created. Without a watcher it does nothing.
        /// </summary>
        private void DestroySkinNotification()
        {
            if (m_skinWatcher != null)
            {
                m_skinWatcher.Stop();
            }
        }

        /// <summary>
        /// Reads the stored colour again on each event. Example: `SkinColor` is Blue and the
        /// registry changes to Red, so `ChangeSkin(Red)` runs on the UI thread, `SkinColor` becomes
        /// Red, then the list images and icon follow. A second event that still reads Red returns
        /// at the comparison. Each `Dispatcher.Invoke` blocks this thread until the UI work is
        /// done. Any exception, including one raised inside the invoked methods, is swallowed, so a
        /// failed switch leaves whatever parts were already applied.
        /// </summary>
        private void HandleSkinChangeEvent(object sender, EventArrivedEventArgs e)
        {
            GuiSkinInfo gsi = new GuiSkinInfo();
            GuiSkinColor skinColor = GuiSkinColor.BlueSkin;

            try
            {
                gsi.GetColor(out skinColor);

                // Registry change events can fire for writes that do not change the colour. This
                // comparison stops the resources being rebuilt for them.
                if (this.SkinColor == skinColor)
                {
                    return;
                }

                // The event arrives on a WMI worker thread, so the resource, list and icon updates
                // are sent to the UI thread through the dispatcher.
                this.Dispatcher.Invoke(new OnChangeToolChainSkin(ChangeSkin), skinColor);

                // Store the colour before the list and icon updates, so a later event with the
                // same colour is ignored even if an update below throws.
                this.SkinColor = skinColor;

                // Runs after the resource dictionaries are swapped, and repaints the list items in
                // place.
                this.Dispatcher.Invoke(new OnChangeToolChainSkin(ChangeToolChainSkin), skinColor);
                // The icon changes last.
                this.Dispatcher.Invoke(new OnChangeToolChainSkin(ChangeWindowIcon), skinColor);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the `Color` value from HKLM in the 32-bit registry view and maps it to a skin
        /// name: `"0"` to blue, `"1"` to orange, `"2"` to green, `"3"` to red. Any other text gives
        /// blue. A missing key or value throws inside the `try`, and the catch also gives blue, so
        /// `skinName` is always set on return.
        /// </summary>
        private void RetrieveSkinNameFromRegistry(ref string skinName)
        {
            String colorString = String.Empty;

            try
            {
                RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey subKey = baseKey.OpenSubKey(@"SOFTWARE\NORRANO\AppCenter");

                colorString = subKey.GetValue("Color").ToString();

                if (colorString == "0")
                {
                    skinName = MainWindow.STR_BLUE_SKIN;
                }
                else if (colorString == "1")
                {
                    skinName = MainWindow.STR_ORANGE_SKIN;
                }
                else if (colorString == "2")
                {
                    skinName = MainWindow.STR_GREEN_SKIN;
                }
                else if (colorString == "3")
                {
                    skinName = MainWindow.STR_RED_SKIN;
                }
                else
                {
                    skinName = MainWindow.STR_BLUE_SKIN;
                }
            }
            catch (Exception)
            {
                skinName = MainWindow.STR_BLUE_SKIN;
            }
        }

        /// <summary>
        /// Creates a new `FlashMgr` on each call. The tool-list builders call this once per build,
        /// and the repaint loops call it for the Face-Wizard item.
        /// </summary>
        private bool Is9SeriesMotherBoard()
        {
            FlashMgr fm = new FlashMgr();

            return fm.GetIs9SeriesMotherBoard();
        }

        private void GetCurrentPath(out string currPath)
        {
            // Returns the application base directory, used as the root for the `Skin` and
            // `Language` folders.
            currPath = AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Finds the tool whose page is being left. It compares the frame's current source, not the
        /// target `e.Uri`, against each `MetaFile`, case-insensitively, and takes the first suffix
        /// match. Example: a current source of `UpdateFileWindow.xaml` matches the Update from file
        /// entry and yields `true`. On the first navigation `CurrentSource` is null, so the method
        /// returns at once.
        /// </summary>
        private void Frame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            Boolean bCheckUnsavedChanges = false;

            Frame f = sender as Frame;
            if (f.CurrentSource == null)
            {
                return;
            }

            foreach (ToolMeta tool in m_ToolMetas)
            {
                if (f.CurrentSource.ToString().EndsWith(tool.MetaFile, StringComparison.OrdinalIgnoreCase))
                {
                    bCheckUnsavedChanges = tool.CheckUnsavedChanges;
                    break;
                }
            }

        }

        /// <summary>
        /// Same pattern as `InitSkinNotification`, but for the language key from
        /// `MultiLanguagePath`. It skips setup if a watcher exists or the key is missing, and
        /// swallows a `ManagementException`.
        /// </summary>
        private void InitCultureNotification()
        {
            if (m_cultureWatcher != null)
            {
                return;
            }

            try
            {
                MultiLanguagePath mlp = new MultiLanguagePath();

                String queryString = String.Empty;

                // Here the query text is fetched before the key check, which is the reverse of the
                // skin version. The text is unused if the key is missing.
                mlp.GetWqlSyntaxForRegisterKeyPath(out queryString);

                if (mlp.IsRegisterKeyExist() == false)
                {
                    return;
                }

                WqlEventQuery query = new WqlEventQuery(queryString);

                m_cultureWatcher = new ManagementEventWatcher(query);

                Console.WriteLine("Waiting for an event...");

                // `HandleCultureChangeEvent` is raised on a WMI thread.
                m_cultureWatcher.EventArrived += new EventArrivedEventHandler(HandleCultureChangeEvent);

                // Start listening for events
                m_cultureWatcher.Start();
            }
            catch (ManagementException)
            {
            }
        }

        /// <summary>
        /// Asks `MultiLanguagePath` for the current language name and has `MultiLanguageResource`
        /// load that language's resources into this window. The constructor, `MainWindow_Loaded`
        /// and the culture handler all call it.
        /// </summary>
        private void LoadLanguageResource()
        {
            string currLang = string.Empty;

            MultiLanguagePath mlp = new MultiLanguagePath();
            MultiLanguageResource mlr = new MultiLanguageResource(this);

            mlp.GetLanguage(out currLang);
            mlr.LoadResource(currLang, true);
        }

        /// <summary>
        /// Reloads resources on each language-key event. Any exception is swallowed, so a failed
        /// reload leaves the previous strings shown.
        /// </summary>
        private void HandleCultureChangeEvent(object sender, EventArrivedEventArgs e)
        {
            try
            {
                LoadLanguageResource();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stops the language watcher when the Dispatcher shuts down. The skin watcher is stopped
        /// earlier, in `MainWindow_Closing`.
        /// </summary>
        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            if (m_cultureWatcher != null)
            {
                m_cultureWatcher.Stop();
            }
        }

        /// <summary>
        /// Clears `pDisplayText` before anything else, so an empty `nodeName` returns `""`.
        /// Otherwise the text comes from `MultiLanguageResource` for the given message type and
        /// node name.
        /// </summary>
        private void RetrieveMessageFromXmlFile(MessageType messageType, String nodeName, ref string pDisplayText)
        {
            string output = String.Empty;

            pDisplayText = String.Empty;

            if (nodeName.Length == 0)
            {
                return;
            }

            MultiLanguageResource mlr = new MultiLanguageResource(this);

            mlr.GetString(messageType, nodeName, out output);

            pDisplayText = output;
        }

        /// <summary>
        /// Same as `RetrieveMessageFromXmlFile`, with the message type fixed to
        /// `MessageType.Errors`.
        /// </summary>
        private void RetrieveErrorMessage(String nodeName, ref string pDisplayText)
        {
            string output = String.Empty;

            pDisplayText = String.Empty;

            if (nodeName.Length == 0)
            {
                return;
            }

            MultiLanguageResource mlr = new MultiLanguageResource(this);

            mlr.GetString(MessageType.Errors, nodeName, out output);

            pDisplayText = output;
        }

        /// <summary>
        /// Clicking empty space or a non-`ToolMeta` leaves `SelectedItem` null, and the click is
        /// ignored. Otherwise the frame navigates to the entry's `MetaFile` as a relative URI.
        /// </summary>
        private void _featureListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string errMsg = String.Empty;

            ToolMeta tool = _featureListBox.SelectedItem as ToolMeta;
            if (tool == null)
            {
                return;
            }

            _featureFrame.Source = new Uri(tool.MetaFile, UriKind.Relative);
        }

        /// <summary>
        /// Builds `&lt;base&gt;\Language\&lt;language&gt;\data.xml` and loads it with
        /// `XDocument.Load`, which throws if the file is absent (nothing here catches it). It takes
        /// the text of the first `Warning` element as the title and the first `AskKillProcess`
        /// element as the message, and both stay empty if the element is missing. Yes ends every
        /// process named `ThermalConsole`; No shuts the application down.
        /// </summary>
        private void AskCloseOtherProcess()
        {
            string message = string.Empty;
            string title = string.Empty;
            string pathLanguage = string.Empty;
            string currPath = string.Empty;
            MultiLanguagePath mg = new MultiLanguagePath();
            mg.GetLanguage(out pathLanguage);

            GetCurrentPath(out currPath);
            currPath += "Language\\";
            currPath += pathLanguage;
            currPath += "\\data.xml";
            XDocument xml = XDocument.Load(currPath);

            var messageData = from xe in xml.Descendants("AskKillProcess") select xe;
            var titleData = from xe in xml.Descendants("Warning") select xe;


            // The loop breaks after one item, so only the first match is used. Casting an
            // `XElement` to string gives its text content.
            foreach (var data in titleData)
            {
                title = (String)data;
                break;
            }

            foreach (var data in messageData)
            {
                message = (String)data;
                break;
            }

            if (CustomMessageBox.Show(title, message, CustomMessageBoxButton.YesNo) == CustomMessageBoxResult.Yes)
            {
                Process[] processes = Process.GetProcesses();
                foreach (Process p in processes)
                {
                    string pName = p.ProcessName;
                    // `ProcessName` carries no `.exe` suffix. `CompareTo` is case-sensitive, so
                    // only this exact name matches.
                    if (pName.CompareTo("ThermalConsole") == 0)
                        p.Kill();
                }
            }
            else
            {
                // Declining ends the whole application, not just this window.
                System.Windows.Application.Current.Shutdown();
            }

        }
    }
}
