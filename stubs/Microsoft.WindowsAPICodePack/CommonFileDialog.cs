// Stand-in for the Windows API Code Pack, which no registry serves: its open and save dialogs,
// written from the program's calls, handing on to WPF's Microsoft.Win32 dialogs.

using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel,
    }

    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            ExtensionList = extensionList;
        }

        public string DisplayName { get; private set; }

        public string ExtensionList { get; private set; }
    }

    public abstract class CommonFileDialog
    {
        private readonly Collection<CommonFileDialogFilter> _filters = new Collection<CommonFileDialogFilter>();

        public string Title { get; set; }

        public string DefaultExtension { get; set; }

        public Collection<CommonFileDialogFilter> Filters
        {
            get { return _filters; }
        }

        /// <summary>
        /// The chosen file or folder, after <see cref="ShowDialog"/> answered Ok.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog(Window owner)
        {
            CommonItemDialog dialog = CreateDialog();
            dialog.Title = Title;

            var fileDialog = dialog as FileDialog;
            if (fileDialog != null)
            {
                fileDialog.DefaultExt = DefaultExtension;
                // The Code Pack splits an extension list on commas and builds the "*.ext" patterns
                // itself. This stub passes ExtensionList verbatim into the WPF filter, so it must
                // already be a pattern such as "*.png".
                fileDialog.Filter = string.Join("|", _filters.Select(f => f.DisplayName + "|" + f.ExtensionList));
            }

            if (dialog.ShowDialog(owner) != true) return CommonFileDialogResult.Cancel;

            FileName = fileDialog != null ? fileDialog.FileName : ((OpenFolderDialog)dialog).FolderName;
            return CommonFileDialogResult.Ok;
        }

        protected abstract CommonItemDialog CreateDialog();
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }

        protected override CommonItemDialog CreateDialog()
        {
            return IsFolderPicker ? new OpenFolderDialog() : new OpenFileDialog();
        }
    }

    public class CommonSaveFileDialog : CommonFileDialog
    {
        protected override CommonItemDialog CreateDialog()
        {
            return new SaveFileDialog();
        }
    }
}
