using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ctrllib
{
    /// <summary>
    /// What the suite's open and save dialogs share; the owner may be null.
    /// </summary>
    public abstract class CustomFileDialog
    {
        protected Window m_owner;

        protected CustomFileDialog(Window owner)
        {
            m_owner = owner;
        }

        public string Title { get; set; }
        public string FileName { get; set; }
        public string DefaultExt { get; set; }
        public string Filter { get; set; }

        /// <summary>
        /// False when the dialog is cancelled or nothing is chosen.
        /// </summary>
        public abstract bool? ShowDialog();
    }

    /// <summary>
    /// Opens one file through picker.filePicker. Filter patterns may be separated by '|' or ';'.
    /// </summary>
    public class CustomOpenFileDialog : CustomFileDialog
    {
        public CustomOpenFileDialog(Window owner) : base(owner)
        {
        }

        public override bool? ShowDialog()
        {
            picker.filePicker dialog = new picker.filePicker();
            dialog.Owner = m_owner;
            dialog.Title = Title;
            dialog.SelectMode = SelectionMode.Single;
            string[] patterns = (Filter ?? string.Empty).Split('|', ';').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
            if (patterns.Length > 0)
            {
                dialog.FileFilter = string.Join("|", patterns);
            }

            if (dialog.ShowDialog() != true || dialog.GetSelectedItems().Count == 0)
            {
                return false;
            }

            FileName = dialog.GetSelectedItems()[0];
            return true;
        }
    }

    /// <summary>
    /// Picks a folder through picker.pathPicker; FileName then names a file in it, with
    /// DefaultExt added when FileName has no extension.
    /// </summary>
    public class CustomSaveFileDialog : CustomFileDialog
    {
        public CustomSaveFileDialog(Window owner) : base(owner)
        {
        }

        public override bool? ShowDialog()
        {
            picker.pathPicker dialog = new picker.pathPicker();
            dialog.Owner = m_owner;
            dialog.Title = Title;

            if (dialog.ShowDialog() != true || string.IsNullOrEmpty(dialog.SelectFolder))
            {
                return false;
            }

            string fileName = Path.Combine(dialog.SelectFolder, FileName ?? string.Empty);
            if (!Path.HasExtension(fileName))
            {
                fileName += DefaultExt;
            }

            FileName = fileName;
            return true;
        }
    }
}
