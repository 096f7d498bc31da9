/*
 * Main window of a WPF editor for content projects. The project is a tree of directories and
 * content items, and each item is built through the MonoGame content pipeline into .xnb files
 * under each platform's project directory; the list of outputs can also be written into a .csproj.
 * Menu commands reach the Executed handlers, and their CanExecute partners gate them on the
 * _project field, the tree selection and the selected platform. SetProject binds a loaded or new
 * project to the tree and hooks name and property events, so renames move built files and edits
 * clear build state. Builds run on their own threads and report state back through the Dispatcher,
 * and nearly every edit sets the project's Dirty flag, which Save and window closing read.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using DW.WPFToolkit;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Xna.Framework.Content.Pipeline;
using MonoGameContentBuild;
using MonoGameContentProcessors;
using Xceed.Wpf.Toolkit.PropertyGrid;

#endregion

namespace ContentFactory
{
    /// <summary>
    ///   程序主窗口
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Construction

        /// <summary>
        ///   构造函数
        /// </summary>
        public MainWindow()
        {
            // InitializeComponent must run first, because the following lines use named controls
            // created by the XAML.
            InitializeComponent();

            // The status list box is bound to CustomContentBuildLogger.Messages. Build failures
            // caught in BuildContent and import errors are appended there as well.
            ContentBuildSystem.RegisterLogger(new CustomContentBuildLogger());
            PipelineManager.Initialize();

            // The platform combo box lists every MonoGamePlatform value, None included.
            // BuildContent returns without work for None, and the CanExecute checks look up a
            // Configuration for whichever value is selected.
            comboBoxPlatform.ItemsSource = Enum.GetValues(typeof (MonoGamePlatform));
            // The importer and processor combo boxes are filled from the attribute lists that
            // PipelineManager reports after Initialize.
            comboBoxImporter.ItemsSource = PipelineManager.GetImporterAttributes();
            comboBoxProcessor.ItemsSource = PipelineManager.GetProcessorAttributes();
            listBox.ItemsSource = CustomContentBuildLogger.Messages;
            // This lets WPF accept changes to the bound Messages collection from threads other
            // than the UI thread, using the collection itself as the lock object.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(CustomContentBuildLogger.Messages, CustomContentBuildLogger.Messages);

            // Each subdirectory of a Languages folder next to the executable becomes one menu item
            // whose header is the folder name. If there is no such folder, no items are added.
            string languagesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages");
            if (Directory.Exists(languagesPath))
            {
                var directory = new DirectoryInfo(languagesPath);
                DirectoryInfo[] languages = directory.GetDirectories();
                foreach (DirectoryInfo language in languages)
                {
                    string name = language.Name;
                    var item = new MenuItem {Header = name};
                    item.Click += MenuItem_Language_Click;
                    menuItemLanguages.Items.Add(item);
                }
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// The open project. It is null until New or Open runs, which is why every CanExecute
        /// handler that touches it tests for null first.
        /// </summary>
        private Project _project;

        #region SetProject

        /// <summary>
        ///   设置项目
        /// </summary>
        /// <param name="project">要设置的项目</param>
        private void SetProject(Project project)
        {
            _project = project;

            // The title uses the save path's file name, or the placeholder when the project has
            // never been saved. For example, "D:\Work\Level1.mcp" gives "Level1 - Content
            // Factory".
            string name = string.IsNullOrWhiteSpace(_project.SavePath) ? "未命名"
                                                                       : Path.GetFileNameWithoutExtension(_project.SavePath);
            Title = string.Format("{0} - Content Factory", name);
            treeListView.ItemsSource = _project.RootDirectories;

            // Tree view columns are indexed by the numeric value of each configuration's platform,
            // so the column order must follow the enum order. A platform not marked Build gets
            // width 0, which hides its column, and 96 otherwise. For example, a configuration
            // whose platform has value 2 and Build false sets column 2 to width 0.
            GridView view = treeListView.View;
            foreach (Configuration config in _project.Configurations)
            {
                GridViewColumn column = view.Columns[(int) config.GamePlatform];
                column.Width = config.Build ? 96f : 0f;
                // Later edits to a configuration re-apply the same width rule through
                // Configuration_PropertyChanged.
                config.PropertyChanged += Configuration_PropertyChanged;
            }
            // Items already in the tree are hooked by walking it here. Items added later are
            // hooked by the project events subscribed next.
            foreach (ContentDirectory directory in _project.RootDirectories)
            {
                RegisterHandlers(directory);
            }

            // Content added to or removed from the project gains or loses both handlers, so new
            // items also move their outputs on rename and clear build state on edits.
            _project.ContentAdded += content =>
                                         {
                                             content.NameChanged += ContentObject_NameChanged;
                                             content.PropertyChanged += Content_PropertyChanged;
                                         };
            _project.ContentRemoved += content =>
                                           {
                                               content.NameChanged -= ContentObject_NameChanged;
                                               content.PropertyChanged -= Content_PropertyChanged;
                                           };
            // Directories only get the rename handler, which moves their output folders.
            _project.DirectoryAdded += directory => { directory.NameChanged += ContentObject_NameChanged; };
            _project.DirectoryRemoved += directory => { directory.NameChanged -= ContentObject_NameChanged; };
        }

        /// <summary>
        ///   注册目录及其内容的事件处理
        /// </summary>
        /// <param name="directory">备选的目录</param>
        private void RegisterHandlers(ContentDirectory directory)
        {
            // The method is recursive: it hooks the directory itself, then each child. Any child
            // that is not a ContentBuilder is treated as a directory and walked the same way.
            directory.NameChanged += ContentObject_NameChanged;

            foreach (ContentObject item in directory.Children)
            {
                if (item is ContentBuilder)
                {
                    var content = item as ContentBuilder;
                    content.NameChanged += ContentObject_NameChanged;
                    content.PropertyChanged += Content_PropertyChanged;
                }
                else
                    RegisterHandlers(item as ContentDirectory);
            }
        }

        #endregion

        #region BuildContent

        /// <summary>
        ///   构建单个内容
        /// </summary>
        /// <param name="content">目的内容</param>
        private void BuildContent(ContentBuilder content, MonoGamePlatform targetPlatform)
        {
            // None has no configuration to build for, so nothing happens.
            if (targetPlatform == MonoGamePlatform.None)
                return;

            // The state decides whether to build. UnCreated always builds, and Created rebuilds
            // only when the forced checkbox is ticked. Any other state, such as Creating while a
            // build is running, is skipped.
            var state = content.GetState(targetPlatform);
            if (state == ContentState.UnCreated ||
                checkBoxForced.IsChecked.Value && state == ContentState.Created)
            {
                // The state is set to Creating on the UI thread before the worker starts, so a
                // second request for the same item and platform sees Creating and returns.
                content.SetState(targetPlatform, ContentState.Creating);

                // The output path is captured here from the current tree, so the worker writes to
                // the path that was valid when the build started.
                string output = GetContentOutput(targetPlatform, content);

                // Each item gets its own thread. Building a directory therefore starts one thread
                // per item, and the caller returns before any build finishes.
                var thread = new Thread(() =>
                                            {
                                                try
                                                {
                                                    // Build blocks this worker thread. State changes go
                                                    // through Dispatcher.Invoke so that they run on the
                                                    // UI thread that owns the window.
                                                    content.Build(output, targetPlatform, null);
                                                    Dispatcher.Invoke(
                                                        new Action(() => content.SetState(targetPlatform, ContentState.Created)));
                                                }
                                                catch (Exception e)
                                                {
                                                    // On failure, the inner exception's message is
                                                    // logged if there is one, otherwise the exception's
                                                    // own message. The state returns to UnCreated, so
                                                    // the next build retries without needing the forced
                                                    // checkbox.
                                                    Dispatcher.Invoke(
                                                        new Action(() =>
                                                            {
                                                                CustomContentBuildLogger.Log((e.InnerException ?? e).Message);
                                                                content.SetState(targetPlatform, ContentState.UnCreated);
                                                            }));
                                                }
                                            });
                thread.Start();
            }
        }

        /// <summary>
        ///   输出子目录
        /// </summary>
        /// <param name="targetPlatform">目的平台</param>
        /// <param name="directory">备选的目录</param>
        /// <param name="directoryName">目录名</param>
        /// <returns></returns>
        private string GetDirectoryOutput(MonoGamePlatform targetPlatform, ContentDirectory directory,
                                          string directoryName = null)
        {
            // The path is built from the leaf up. It starts with the directory's own name or the
            // name passed in, inserts each ancestor at the front, and puts the platform directory
            // first. For example, platform directory "D:\Game\Win" and directory "Enemies" under
            // root "Sprites", with directoryName "Foes", give "D:\Game\Win\Sprites\Foes".
            var paths = new List<string>();
            // The directoryName parameter lets ContentObject_NameChanged compute paths for both
            // the old and the new name of the same directory.
            paths.Add(directoryName ?? directory.Name);

            ContentDirectory parentDirectory = directory.Parent;
            while (parentDirectory != null)
            {
                paths.Insert(0, parentDirectory.Name);
                parentDirectory = parentDirectory.Parent;
            }
            // When the platform has no configuration, this inserts null and Path.Combine throws
            // ArgumentNullException.
            paths.Insert(0, GetPlatformDirectory(targetPlatform));
            return Path.Combine(paths.ToArray());
        }

        /// <summary>
        ///   生成子内容的输出路径
        /// </summary>
        /// <param name="targetPlatform">目的平台</param>
        /// <param name="content">子内容</param>
        /// <param name="contentName">内容名</param>
        /// <returns></returns>
        private string GetContentOutput(MonoGamePlatform targetPlatform, ContentBuilder content,
                                        string contentName = null)
        {
            // This is the same walk as GetDirectoryOutput, starting from the item's name with
            // ".xnb" appended. For example, item "Hero" in "Sprites" under root "Content", with
            // platform directory "D:\Game\Win", gives "D:\Game\Win\Content\Sprites\Hero.xnb".
            var paths = new List<string>();
            contentName = contentName ?? content.Name;
            paths.Add(contentName + ".xnb");

            ContentDirectory directory = content.Parent;
            while (directory != null)
            {
                paths.Insert(0, directory.Name);
                directory = directory.Parent;
            }
            paths.Insert(0, GetPlatformDirectory(targetPlatform));
            return Path.Combine(paths.ToArray());
        }

        /// <summary>
        ///   生成子内容的相对路径
        /// </summary>
        /// <param name="content">子内容</param>
        /// <returns></returns>
        private string GetRelativeContentOutput(ContentBuilder content)
        {
            // This is the same walk without the platform directory. It gives a path such as
            // "Content\Sprites\Hero.xnb", which UpdateElement writes into the platform project
            // file.
            var paths = new List<string>();
            paths.Add(content.Name + ".xnb");

            ContentDirectory directory = content.Parent;
            while (directory != null)
            {
                paths.Insert(0, directory.Name);
                directory = directory.Parent;
            }
            return Path.Combine(paths.ToArray());
        }

        /// <summary>
        ///   获取目录下的内容
        /// </summary>
        /// <param name="contents">内容列表</param>
        /// <param name="directory">欲获取的目录</param>
        /// <param name="child">是否遍历子目录</param>
        private void GetContents(List<ContentBuilder> contents, ContentDirectory directory, bool child)
        {
            // Items are appended to the caller's list without clearing it, in child order.
            // Subdirectories are entered depth first only when child is true, which lets
            // Command_BuildAll_Executed gather all roots into one list.
            foreach (ContentObject obj in directory.Children)
            {
                if (obj is ContentBuilder)
                    contents.Add(obj as ContentBuilder);
                else if (child)
                    GetContents(contents, obj as ContentDirectory, child);
            }
        }

        #endregion

        #region Misc

        /// <summary>
        ///   获取目的平台目录
        /// </summary>
        /// <param name="targetPlatform">目的平台</param>
        /// <returns></returns>
        private string GetPlatformDirectory(MonoGamePlatform targetPlatform)
        {
            // Returns null when the project has no configuration for the platform.
            Configuration config = _project.GetConfig(targetPlatform);
            return config != null ? config.ProjectDirectory : null;
        }

        /// <summary>
        ///   检查项目的目标平台
        /// </summary>
        private bool CheckPlatform()
        {
            // This helper and the next two read the platform combo box and look up its
            // configuration. This one requires the configuration to exist with Build set, and it
            // gates the build commands.
            var platform = (MonoGamePlatform) comboBoxPlatform.SelectedItem;
            Configuration config = _project.GetConfig(platform);
            return config != null && config.Build;
        }

        /// <summary>
        ///   当选中的项目是有效的平台项目时返回 true
        /// </summary>
        /// <returns></returns>
        private bool CheckPlatformProject()
        {
            var platform = (MonoGamePlatform) comboBoxPlatform.SelectedItem;
            Configuration config = _project.GetConfig(platform);
            // Only a non-null ProjectFile is required here. Command_Update_Executed checks that
            // the file exists and is a .csproj.
            return config != null && config.ProjectFile != null;
        }

        /// <summary>
        ///   获取项目文件
        /// </summary>
        /// <returns></returns>
        private string GetPlatformProject()
        {
            var platform = (MonoGamePlatform) comboBoxPlatform.SelectedItem;
            Configuration config = _project.GetConfig(platform);
            return config != null ? config.ProjectFile : null;
        }

        #endregion

        #region Project

        /// <summary>
        ///   更新项目元素
        /// </summary>
        /// <param name="parent">父元素</param>
        /// <param name="space">命名空间</param>
        /// <param name="directory">要添加的目录</param>
        private void UpdateElement(XElement parent, XNamespace space, ContentDirectory directory)
        {
            // The whole tree under the directory is flattened into parent: each content item
            // becomes one None element, and directories add no element of their own. For example,
            // Hero in Content\Sprites adds a None element with Include "Content\Sprites\Hero.xnb"
            // and a CopyToOutputDirectory child of PreserveNewest.
            foreach (ContentObject obj in directory.Children)
            {
                if (obj is ContentBuilder)
                {
                    var content = obj as ContentBuilder;
                    // Element names are built in the document's namespace so they match the other
                    // elements of the MSBuild project file.
                    parent.Add(new XElement(space + "None",
                                            new XAttribute("Include", GetRelativeContentOutput(content)),
                                            new XElement(space + "CopyToOutputDirectory", "PreserveNewest")));
                }
                else
                {
                    UpdateElement(parent, space, obj as ContentDirectory);
                }
            }
        }

        #endregion

        #endregion

        #region Event handling methods

        #region Project menu

        /// <summary>
        ///   命令可执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_New_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        ///   命令被执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_New_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The settings dialog's result is not checked. The project is used whether the dialog
            // was confirmed or closed.
            Project project = Project.Create();
            var dialog = new ProjectSettingsDialog {Project = project, Owner = this};
            dialog.ShowDialog();
            // A new project starts with one root directory named "Content", added after the dialog
            // closes.
            project.RootDirectories.Add(new ContentDirectory {Project = project, Name = "Content"});

            SetProject(project);
        }

        /// <summary>
        ///   命令可执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Open_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        ///   命令被执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
                             {
                                 Title = "选择要打开的项目文件：",
                                 Filter = "MonoGame Content Project|*.mcp",
                                 Multiselect = false
                             };
            if (dialog.ShowDialog(this) == true)
            {
                // SavePath is set before SetProject, so the title shows the opened file's name and
                // Save writes back to the same file.
                Project project = Project.Load(dialog.FileName);
                project.SavePath = dialog.FileName;
                SetProject(project);
            }
        }

        /// <summary>
        ///   命令可执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Save is enabled only while there are unsaved changes.
            e.CanExecute = _project != null && _project.Dirty;
        }

        /// <summary>
        ///   命令被执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A project that was never saved has no existing file at SavePath, because File.Exists
            // returns false for null. In that case Save falls through to Save As and its file
            // dialog.
            if (File.Exists(_project.SavePath))
            {
                _project.Save(_project.SavePath);
            }
            else
            {
                // Save As ignores sender and e, so Window_Closing can call Save with nulls.
                Command_SaveAs_Executed(sender, e);
            }
        }

        /// <summary>
        ///   命令可执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_SaveAs_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _project != null;
        }

        /// <summary>
        ///   命令被执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dialog = new SaveFileDialog
                             {
                                 Title = "选择要保存项目的路径：",
                                 DefaultExt = ".mcp",
                                 Filter = "MonoGame Content Project|*.mcp"
                             };
            if (dialog.ShowDialog(this) == true)
            {
                // SavePath changes only after Save returns, so if Save throws, the previous path
                // is kept.
                _project.Save(dialog.FileName);
                _project.SavePath = dialog.FileName;
            }
        }

        /// <summary>
        ///   命令可执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Settings_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _project != null;
        }

        /// <summary>
        ///   命令被执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Settings_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The dialog edits the open project itself. Configuration changes reach the grid
            // columns through Configuration_PropertyChanged.
            var dialog = new ProjectSettingsDialog {Project = _project, Owner = this};
            dialog.ShowDialog();
        }

        /// <summary>
        ///   命令可执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        ///   命令被执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Closing goes through Window_Closing, which asks about unsaved changes.
            Close();
        }

        #endregion

        #region Content menu

        /// <summary>
        ///   命令可执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Delete, Import, Create and AddDir accept any tree item, while Replace and Edit
            // require a content item.
            e.CanExecute = _project != null && treeListView != null && treeListView.SelectedItem is ViewObject;
        }

        /// <summary>
        ///   命令被执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only the tree entry is removed here. Built output files on disk are not touched by
            // this handler.
            if (treeListView.SelectedItem is ContentBuilder)
            {
                var content = treeListView.SelectedItem as ContentBuilder;
                content.Parent.RemoveContent(content);
            }
            else
            {
                // Any selected item that is not a content item is treated as a directory.
                var directory = treeListView.SelectedItem as ContentDirectory;
                // Only a root directory has no parent: it is removed from the project's roots.
                if (directory.Parent == null) _project.RootDirectories.Remove(directory);
                else directory.Parent.RemoveDirectory(directory);
            }

            _project.Dirty = true;
        }

        /// <summary>
        ///   命令可执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Replace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Replace needs a content item, because it swaps that item's source file.
            e.CanExecute = _project != null && treeListView != null && treeListView.SelectedItem is ContentBuilder;
        }

        /// <summary>
        ///   命令被执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Replace_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dialog = new OpenFileDialog {Title = "选择要导入的本地文件：", Multiselect = false};
            if (dialog.ShowDialog(this) == true)
            {
                // The importer is chosen from the new file. When none matches, the error is logged
                // and the item keeps its old file, importer and processor.
                var item = treeListView.SelectedItem as ContentBuilder;
                // 自动类型判断
                ContentImporterAttribute importerAttribute = PipelineManager.GetDefaultImporterAttribute(dialog.FileName);
                if (importerAttribute == null)
                {
                    CustomContentBuildLogger.Log(string.Format("替换“{0}”出错！找不到该类素材的导入器。", dialog.FileName));
                    return;
                }

                // The processor is reset to the default for the new importer, replacing any
                // earlier choice. Content_PropertyChanged clears build state when the item reports
                // FileName, Importer or Processor changes.
                item.FileName = dialog.FileName;
                item.ImporterAttribute = importerAttribute;
                item.ProcessorAttribute = PipelineManager.GetDefaultProcessorAttribute(importerAttribute);
                _project.Dirty = true;
            }
        }

        /// <summary>
        ///   命令可执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Build_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Build needs the platform selected in the combo box to have a configuration with
            // Build set, plus a selected tree item.
            e.CanExecute = _project != null && CheckPlatform() && treeListView != null &&
                           treeListView.SelectedItem is ViewObject;
        }

        /// <summary>
        ///   命令被执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Build_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var platform = (MonoGamePlatform) comboBoxPlatform.SelectedItem;

            // A selected content item builds alone. A selected directory builds its direct items,
            // plus those in all its subdirectories when the child checkbox is ticked.
            if (treeListView.SelectedItem is ContentBuilder)
            {
                var content = treeListView.SelectedItem as ContentBuilder;
                BuildContent(content, platform);
            }
            else
            {
                var directory = treeListView.SelectedItem as ContentDirectory;
                var contents = new List<ContentBuilder>();
                GetContents(contents, directory, checkBoxChild.IsChecked.Value);

                foreach (ContentBuilder content in contents)
                {
                    BuildContent(content, platform);
                }
            }
            // Dirty is set right away, before the threads finish, because build states have
            // already changed.
            _project.Dirty = true;
        }

        /// <summary>
        ///   命令可执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_BuildAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _project != null && CheckPlatform();
        }

        /// <summary>
        ///   命令被执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_BuildAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var platform = (MonoGamePlatform) comboBoxPlatform.SelectedItem;
            var contents = new List<ContentBuilder>();

            // Every root is walked with child set to true, so the child checkbox has no effect on
            // Build All.
            foreach (ContentDirectory root in _project.RootDirectories)
            {
                GetContents(contents, root, true);
            }

            foreach (ContentBuilder content in contents)
            {
                BuildContent(content, platform);
            }
            // As with Build, Dirty is set while builds may still be running.
            _project.Dirty = true;
        }

        /// <summary>
        ///   命令可执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Update_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _project != null && CheckPlatformProject();
        }

        /// <summary>
        ///   命令被执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Update_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string projectFile = GetPlatformProject();

            // Only an existing file whose extension is .csproj, in any letter case, is changed.
            // Anything else is left alone without a message.
            if (File.Exists(projectFile) && Path.GetExtension(projectFile).ToUpper() == ".CSPROJ")
            {
                XDocument document = XDocument.Load(projectFile);
                XNamespace ns = document.Root.Name.Namespace;

                // Descendants searches the whole document, and the first ItemGroup whose Condition
                // exactly matches the marker string is reused.
                IEnumerable<XElement> groups = document.Root.Descendants(ns + "ItemGroup");
                XElement group = null;

                foreach (XElement item in groups)
                {
                    XAttribute condition = item.Attribute("Condition");
                    // The marker condition compares two quoted literals that differ, so MSBuild
                    // includes the group's items. The attribute also marks the group as the one
                    // this command owns.
                    if (condition != null && condition.Value == "'ContentFactory'!=''")
                    {
                        group = item;
                        break;
                    }
                }

                // A missing group is appended to the project root. An existing group is emptied,
                // so the list is rebuilt from the current tree and items deleted from the project
                // drop out.
                if (group == null)
                {
                    group = new XElement(ns + "ItemGroup", new XAttribute("Condition", "'ContentFactory'!=''"));
                    document.Root.Add(group);
                }
                else
                    group.RemoveNodes();

                // All roots are written, whatever item is selected.
                foreach (ContentDirectory root in _project.RootDirectories)
                {
                    UpdateElement(group, ns, root);
                }

                // 传统的方法修改项目文件太麻烦，简单粗暴加一个记录 None 的 Group
                document.Save(projectFile);
            }
        }

        /// <summary>
        ///   命令可执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Import_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _project != null && treeListView != null && treeListView.SelectedItem is ViewObject;
        }

        /// <summary>
        ///   命令被执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Import_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dialog = new OpenFileDialog {Title = "选择要导入的本地文件：", Multiselect = true};

            if (dialog.ShowDialog(this) == true)
            {
                // New items go into the selected directory, or into the parent of the selected
                // content item.
                ContentDirectory directory = treeListView.SelectedItem is ContentDirectory
                                                 ? treeListView.SelectedItem as ContentDirectory
                                                 : (treeListView.SelectedItem as ContentBuilder).Parent;
                foreach (string file in dialog.FileNames)
                {
                    // Files that no longer exist are skipped without a message. Files with no
                    // matching importer are logged and skipped, and the rest of the selection
                    // still imports.
                    if (!File.Exists(file))
                        continue;

                    // 自动类型判断
                    ContentImporterAttribute importerAttribute = PipelineManager.GetDefaultImporterAttribute(file);
                    if (importerAttribute == null)
                    {
                        CustomContentBuildLogger.Log(string.Format("导入“{0}”出错！找不到该类素材的导入器。", file));
                        continue;
                    }

                    // The item's name is the file name without its extension, compression follows
                    // the project default, and importer and processor are the defaults for that
                    // file.
                    directory.AddContent(new ContentBuilder
                                             {
                                                 FileName = file,
                                                 Name = Path.GetFileNameWithoutExtension(file),
                                                 CompressContent = _project.DefaultCompressContent,
                                                 ImporterAttribute = importerAttribute,
                                                 ProcessorAttribute = PipelineManager.GetDefaultProcessorAttribute(importerAttribute)
                                             });
                }

                // Only a selected directory is expanded to show what was added. ContainerFromItem
                // can return null, and then nothing is expanded.
                if (treeListView.SelectedItem is ContentDirectory)
                {
                    var item =
                        treeListView.ItemContainerGenerator.ContainerFromItem(treeListView.SelectedItem) as
                        TreeListViewItem;

                    if (item != null)
                        item.IsExpanded = true;
                }
                _project.Dirty = true;
            }
        }

        /// <summary>
        ///   命令可执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Create_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _project != null && treeListView != null && treeListView.SelectedItem is ViewObject;
        }

        /// <summary>
        ///   命令被执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Create_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The steps are: choose a data type, choose an .xml path, create an instance of the
            // type, save it there, add the file as a content item, then show the editor on it.
            var dialog = new CreateCustomDataDialog {Owner = this};

            if (dialog.ShowDialog() == true)
            {
                var saveDialog = new CommonSaveFileDialog
                                     {
                                         Title = "选择自定义数据的保存路径：",
                                         DefaultExtension = ".xml"
                                     };
                saveDialog.Filters.Add(new CommonFileDialogFilter("Xml 文档", "*.xml"));
                if (saveDialog.ShowDialog(this) == CommonFileDialogResult.Ok)
                {
                    try
                    {
                        // The data type must have a public parameterless constructor. Any failure
                        // in this block, including a missing constructor, is logged, and then
                        // no item is added.
                        object data = Activator.CreateInstance(dialog.DataType);

                        // The editor saves the fresh instance first, so the .xml file exists
                        // before it is added as content.
                        var editor = new CustomDataEditDialog
                                         {Owner = this, CustomData = data, SavePath = saveDialog.FileName};
                        editor.Save();

                        ContentDirectory directory = treeListView.SelectedItem is ContentDirectory
                                                         ? treeListView.SelectedItem as ContentDirectory
                                                         : (treeListView.SelectedItem as ContentBuilder).Parent;
                        // 自动类型判断
                        ContentImporterAttribute importerAttribute = PipelineManager.GetDefaultImporterAttribute(saveDialog.FileName);
                        // The importer is looked up from the saved .xml path, in the same way
                        // Import does for chosen files.
                        directory.AddContent(new ContentBuilder
                                                 {
                                                     FileName = saveDialog.FileName,
                                                     Name = Path.GetFileNameWithoutExtension(saveDialog.FileName),
                                                     CompressContent = _project.DefaultCompressContent,
                                                     ImporterAttribute = importerAttribute,
                                                     ProcessorAttribute = PipelineManager.GetDefaultProcessorAttribute(importerAttribute)
                                                 });

                        if (treeListView.SelectedItem is ContentDirectory)
                        {
                            var item =
                                treeListView.ItemContainerGenerator.ContainerFromItem(treeListView.SelectedItem) as
                                TreeListViewItem;

                            if (item != null)
                                item.IsExpanded = true;
                        }

                        // The editor is shown without blocking, after the item is already in the
                        // tree.
                        editor.Show();
                        _project.Dirty = true;
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the steps above is reported in the status list, and the
                        // project is not marked dirty.
                        CustomContentBuildLogger.Log((ex.InnerException ?? ex).Message);
                    }
                }
            }
        }

        /// <summary>
        ///   命令可执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Edit_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Edit needs a content item, because it opens that item's source file.
            e.CanExecute = _project != null && treeListView != null && treeListView.SelectedItem is ContentBuilder;
        }

        /// <summary>
        ///   命令被执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_Edit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var item = treeListView.SelectedItem as ContentBuilder;

            // Files ending in .xml, in any letter case, open in the custom data editor loaded from
            // that file.
            if (Path.GetExtension(item.FileName).ToUpper() == ".XML")
            {
                var dialog = new CustomDataEditDialog {Owner = this, SavePath = item.FileName};
                dialog.Load();
                dialog.Show();
            }
            else
            {
                // Every other file is opened through the shell with whatever program is associated
                // with its extension.
                var process = new Process {StartInfo = {FileName = item.FileName, UseShellExecute = true}};
                process.Start();
            }
        }

        #endregion

        #region Group menu

        /// <summary>
        ///   命令可执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_AddRoot_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _project != null;
        }

        /// <summary>
        ///   命令被执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_AddRoot_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // New roots are always named "Root", so using this repeatedly gives several roots with
            // the same name.
            _project.RootDirectories.Add(new ContentDirectory {Name = "Root", Project = _project});
            _project.Dirty = true;
        }

        /// <summary>
        ///   命令可执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_AddDir_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _project != null && treeListView != null && treeListView.SelectedItem is ViewObject;
        }

        /// <summary>
        ///   命令被执行时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Command_AddDir_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // As with Import, the new directory, named "Directory", goes under the selected
            // directory or under the selected content item's parent.
            var directory = treeListView.SelectedItem is ContentDirectory
                                ? treeListView.SelectedItem as ContentDirectory
                                : (treeListView.SelectedItem as ContentBuilder).Parent;
            directory.AddDirectory(new ContentDirectory { Name = "Directory", Project = _project });

            if (treeListView.SelectedItem is ContentDirectory)
            {
                var item = treeListView.ItemContainerGenerator.ContainerFromItem(treeListView.SelectedItem) as 
                    TreeListViewItem;

                if (item != null)
                    item.IsExpanded = true;
            }

            _project.Dirty = true;
        }

        #endregion

        #region Window events

        /// <summary>
        ///   平台目录属性变更时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on a configuration re-applies the column width rule from
            // SetProject and marks the project dirty.
            var config = sender as Configuration;
            GridView view = treeListView.View;
            GridViewColumn column = view.Columns[(int) config.GamePlatform];
            column.Width = config.Build ? 96f : 0f;
            _project.Dirty = true;
        }

        /// <summary>
        ///   名称发生改变时被调用
        /// </summary>
        /// <param name="obj">改变的对象</param>
        /// <param name="oldName">旧名字</param>
        /// <param name="newName">新名字</param>
        private void ContentObject_NameChanged(ContentObject obj, string oldName, string newName)
        {
            // Renaming an item moves its built .xnb for every platform with Build set, so existing
            // outputs follow the new name. For example, Hero renamed to Player in Content\Sprites
            // moves "D:\Game\Win\Content\Sprites\Hero.xnb" to
            // "D:\Game\Win\Content\Sprites\Player.xnb".
            if (obj is ContentBuilder)
            {
                var content = obj as ContentBuilder;
                foreach (Configuration config in _project.Configurations)
                {
                    if (config.Build)
                    {
                        string oldOutput = GetContentOutput(config.GamePlatform, content, oldName);
                        string newOutput = GetContentOutput(config.GamePlatform, content, newName);

                        // Nothing is moved when no output exists yet. If a file already exists at
                        // the new path, File.Move throws an IOException.
                        if (File.Exists(oldOutput))
                            File.Move(oldOutput, newOutput);
                    }
                }
            }
            else
            {
                // Renaming a directory moves its whole output folder, carrying every built file
                // under it.
                var directory = obj as ContentDirectory;
                foreach (Configuration config in _project.Configurations)
                {
                    if (config.Build)
                    {
                        string oldOutput = GetDirectoryOutput(config.GamePlatform, directory, oldName);
                        string newOutput = GetDirectoryOutput(config.GamePlatform, directory, newName);

                        if (Directory.Exists(oldOutput))
                            Directory.Move(oldOutput, newOutput);
                    }
                }
            }

            // A rename always marks the project dirty, whether or not any files were moved.
            _project.Dirty = true;
        }

        /// <summary>
        ///   内容属性发生改变时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Content_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var content = sender as ContentBuilder;
            // Changes to the source file, compression, importer or processor make existing output
            // out of date, so the build state is cleared.
            if (e.PropertyName == "FileName" || 
                e.PropertyName == "CompressContent" ||
                e.PropertyName == "Importer" ||
                e.PropertyName == "Processor")
            {
                content.ClearState();
            }
            // Any reported property change marks the project dirty, including those that do not
            // clear the state.
            _project.Dirty = true;
        }

        /// <summary>
        ///   按键被按下时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Preview events arrive before the click reaches its target. Moving focus to the tree
            // makes the name box lose focus first.
            if (textBoxName.IsFocused)
                treeListView.Focus();
        }

        /// <summary>
        ///   窗口关闭时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_project != null && _project.Dirty)
            {
                // Yes saves, No closes without saving, and Cancel keeps the window open.
                var result = MessageBox.Show("素材项目已编辑，是否现在保存？", "Content Factory", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // If the user cancels the Save As dialog, the project stays dirty and the window stays open.
                    Command_Save_Executed(null, null);
                    e.Cancel = _project.Dirty;
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        ///   内容属性改变时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void PropertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            var property = sender as PropertyGrid;
            // Only the selected content item is checked against the grid's selected object.
            var content = treeListView.SelectedItem as ContentBuilder;
            if (content != null)
            {
                // The build state is cleared only when the grid shows the selected item's importer
                // or processor object. Edits to other objects in the grid leave the state alone.
                if (content.Importer == property.SelectedObject ||
                    content.Processor == property.SelectedObject)
                {
                    // 清空生成，需要重新生成
                    content.ClearState();
                }
            }
        }

        /// <summary>
        ///   双击内容列表时被调用
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void TreeListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking a content item acts like Edit. Double-clicking a directory does
            // nothing here.
            if (treeListView.SelectedItem is ContentBuilder)
            {
                Command_Edit_Executed(null, null);
            }
        }

        /// <summary>
        ///   当语言按钮被点击时
        /// </summary>
        /// <param name="sender">消息产生方</param>
        /// <param name="e">事件对象</param>
        private void MenuItem_Language_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            // The header is the language folder name set in the constructor, and it is passed
            // unchanged to the application.
            var name = (string) item.Header;

            (Application.Current as App).ApplyLanguage(name);
        }

        #endregion

        private void MenuItem_About_Click(object sender, RoutedEventArgs e)
        {
            // The About dialog is shown modally without an owner window.
            new AboutDialog().ShowDialog();
        }

        #endregion
    }
}
