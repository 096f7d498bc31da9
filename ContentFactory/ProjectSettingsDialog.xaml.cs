/*
 * Dialog for editing a Project, which is bound as the window's DataContext. The per-configuration
 * buttons find their Configuration through the clicked button's DataContext. The browse buttons
 * store the chosen folder or .csproj path only when the picker returns Ok, and Clear sets
 * ProjectFile to null. Closing is checked: every configuration with Build on needs an existing
 * ProjectDirectory, and if none has Build on the user must confirm.
 */
using System.Windows;
using System.Windows.Controls;

namespace ContentFactory {
	/// <summary>
	/// ProjectSettingsDialog.xaml 的交互逻辑
	/// </summary>
	public partial class ProjectSettingsDialog : Window {
		public Project Project {
			get { return DataContext as Project; }
			set { DataContext = value; }
		}

		public ProjectSettingsDialog() {
			InitializeComponent();
		}

		private void Button_BrowserDirectory_Click(object sender, RoutedEventArgs e) {
			Button button = sender as Button;
			// The Configuration is taken from the button's DataContext, so each handler acts on
			// the item the button belongs to.
			Configuration configuration = button.DataContext as Configuration;

			Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog() {
				Title = string.Format("选择针对 {0} 平台的游戏目录：", configuration.GamePlatform),
				IsFolderPicker = true,
			};

			if (dialog.ShowDialog(this) == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok) {
				configuration.ProjectDirectory = dialog.FileName;
			}
		}

		private void Button_BrowserFile_Click(object sender, RoutedEventArgs e) {
			Button button = sender as Button;
			Configuration configuration = button.DataContext as Configuration;

			Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog() {
				Title = string.Format("选择针对 {0} 平台的游戏项目：", configuration.GamePlatform),
				DefaultExtension = ".csproj",
			};
			dialog.Filters.Add(new Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogFilter("游戏项目(*.csproj)", "*.csproj"));

			if (dialog.ShowDialog(this) == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok) {
				configuration.ProjectFile = dialog.FileName;
			}
		}

		private void Button_Clear_Click(object sender, RoutedEventArgs e) {
			Button button = sender as Button;
			Configuration configuration = button.DataContext as Configuration;

			configuration.ProjectFile = null;
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			bool result = false;

			// The loop stops at the first invalid configuration, so only one warning appears. For
			// example, with two built configurations and the first lacking a directory, the second
			// is never checked.
			foreach (Configuration configuration in Project.Configurations) {
				if (configuration.Build) {
					result = true;
					// Directory.Exists returns false for a null or empty path, so an unset
					// directory also blocks closing.
					if (!System.IO.Directory.Exists(configuration.ProjectDirectory)) {
						MessageBox.Show(this, string.Format("已开启针对 {0} 平台素材生成功能，但项目目录未设置或设置错误！", configuration.GamePlatform), "Content Factory", MessageBoxButton.OK, MessageBoxImage.Exclamation);
						e.Cancel = true;
						break;
					}
				}
			}

			// This is reached as false only when no configuration has Build on; a failed directory
			// check leaves it true and skips this prompt.
			if (!result) {
				MessageBoxResult confirm = MessageBox.Show(this, "未针对任何平台开启素材生成功能，是否保持当前设置？", "Content Factory", MessageBoxButton.YesNo, MessageBoxImage.Question);
				// Answering No cancels the close so the user can keep editing.
				e.Cancel = confirm != MessageBoxResult.Yes;
			}
		}
	}
}
