/*
 * Code-behind for a folder-picker window whose tree is driven by a BrowserViewModel taken from
 * layoutRoot's data context. It turns the tree selection into a local path and an IsValidSelection
 * flag. Double-click and the arrow keys expand or collapse folders, and Filter and
 * ShowNewFolderButton are forwarded to the view model. An initial path becomes the URI of its
 * nearest existing folder, and closing the window asks the view model to stop outstanding work.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Ellemex.Framework.Picker.ViewModels;
using Ellemex.Framework.Toolkit;
using Ellemex.Framework.Toolkit.TreeProvider;

namespace Ellemex.Framework.Picker
{
    public partial class TreePicker
    {
        /// <summary>
        /// data tree filter
        /// </summary>
        private INodeFilter _filter;
        public static readonly DependencyProperty IsValidSelectionProperty = DependencyProperty.Register("IsValidSelection", typeof(bool), typeof(TreePicker));

		public TreePicker()
		{
            InitializeComponent();
            Title = "Select folder";
            // The view model is given the tree control so it can work with it directly.
            BrowserViewModel browser = (BrowserViewModel)layoutRoot.DataContext;
            browser.FolderTree = this.FolderTree;
			FolderTree.Focus();
		}

        private void FolderTree_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the new selection in view. IsValidSelection is true only when the selected
            // folder has a URI.
            FolderTree.ScrollIntoView(FolderTree.SelectedItem);
            IsValidSelection = (SelectedPath != null);
            
        }

        private void fileSystemTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FolderItemViewModel folder = FolderTree.SelectedItem as FolderItemViewModel;
            if (folder == null)
                return;
            // The expansion is toggled only when the selected item's container is found and is
            // under the pointer; otherwise the double-click is ignored.
            UIElement uie = FolderTree.ItemContainerGenerator.ContainerFromItem(folder) as UIElement;
            if (uie == null || !uie.IsMouseOver)
                return;
            folder.IsExpanded = !folder.IsExpanded;
        }

        private void FolderTree_KeyDown(object sender, KeyEventArgs e)
        {
            FolderItemViewModel folder = FolderTree.SelectedItem as FolderItemViewModel;
            if (folder == null)
                return;
            // Marking the key as handled stops the tree's own arrow-key handling from also
            // running.
            if (e.Key == Key.Left)
            {
                folder.IsExpanded = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                folder.IsExpanded = true;
                e.Handled = true;
            }
        }

        private void OnOkBtn(object sender, RoutedEventArgs e)
        {
            if (SelectedPath == null)
            {
                // OK is expected to be disabled when nothing is selected, so reaching it without a
                // selection throws instead of closing.
                throw new FrameworkException("Ok button must be disabled");
            }
            // WPF throws when DialogResult is set on a window not shown with ShowDialog, so it is
            // set only when the window is modal.
            if (IsModal)
            {
                DialogResult = true;
            }
            Close();
        }

        public bool IsModal
        {
            get
            {
                // Window has no public modal flag, so a private field is read through reflection.
                // If the field is missing or can't be read, the error is logged and false is
                // returned.
                FieldInfo fi = typeof(Window).GetField("_showingAsDialog", BindingFlags.Instance | BindingFlags.NonPublic);
                if (fi == null)
                {
                    Logger.Error("Window field _showingAsDialog is not available, IsModal is returning false");
                    return false;
                }
                Exception exFieldsAccessError = null;
                try
                {
                    return (bool)fi.GetValue(this);
                }
                catch (TargetException te) { exFieldsAccessError = te; }
                catch (NotSupportedException nse) { exFieldsAccessError = nse; }
                catch (FieldAccessException fae) { exFieldsAccessError = fae; }
                catch (ArgumentException ae) { exFieldsAccessError = ae; }

                Logger.Error("Obtaining value of reflection type failed, ", exFieldsAccessError);
                return false;
            }
        }

        private void OnCancelBtn(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Stop any outstanding work
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            BrowserViewModel browserViewModel = FindResource("Browser") as BrowserViewModel;
            if (browserViewModel != null)
            {
                browserViewModel.OnStop();
            }

            base.OnClosing(e);
        }

        private void OnNewFolderBtn(object sender, RoutedEventArgs e)
        {
            // The current selection becomes the parent of the new folder.
            NewFolderDialog f = new NewFolderDialog(SelectedPath);

            f.Owner = this;
            f.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            f.ShowDialog();
        }
        /// <summary>
        /// Specifies filter for folders shown
        /// </summary>
        public INodeFilter Filter
        {
            get { return _filter; }
            set
            {
                // The filter is kept here and also passed to the view model.
                _filter = value;
                ((BrowserViewModel)layoutRoot.DataContext).Filter = value;
            }
        }

        /// <summary>
        /// Makes sure path has a directory separator at the end.
        /// </summary>
        /// <param name="path">filesystem path</param>
        private void AppendSeparatorToPath(ref string path)
        {
            // For example, "C:\tmp" becomes "C:\tmp\", while "C:\tmp\" and "C:\tmp/" are left as
            // they are.
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString())
                && !path.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                path = path + Path.DirectorySeparatorChar.ToString();
            }
        }

        /// <summary>
        /// Returns null for null or empty input, for a path that can't be resolved, or when no
        /// ancestor exists.
        /// </summary>
        private Uri FolderUriFromPath(string path)
        {
            if (path == null || path.Length == 0)
            {
                return null;
            }

            // Get the full path - it may fail with something like “c:\tmp\foo\.\bar.txt” or a mal-formed path
            try
            {
                AppendSeparatorToPath(ref path);
                path = System.IO.Path.GetFullPath(path);
                // find the nearest ancestor that exists
                while (!Directory.Exists(path))
                {
                    // Example: climbing from "C:\a\b\" when only C:\a exists. The first step only
                    // strips the separator to "C:\a\b", and the next gives "C:\a", which exists. A
                    // root that doesn't exist gives null.
                    path = System.IO.Path.GetDirectoryName(path);

                    if (path == null)
                    {
                        return null;
                    }
                }
            }
            catch (ArgumentException ae)
            {
                System.Diagnostics.Trace.TraceError("The path has a wrong format or is corrupted: " + ae.Message);
                return null;
            }
            catch (PathTooLongException ptle)
            {
                System.Diagnostics.Trace.TraceError(ptle.Message);
                return null;
            }
            catch (System.Security.SecurityException se)
            {
                System.Diagnostics.Trace.TraceError(se.Message);
                return null;
            }
            catch (NotSupportedException)
            {
                System.Diagnostics.Trace.TraceError("Path format is not supported.");
                return null;
            }
            AppendSeparatorToPath(ref path);
            try
            {
                return new Uri(path);
            }
            catch (UriFormatException)
            {
                System.Diagnostics.Trace.TraceError("Uri format is invalid");
                return null;
            }
        }

		/// <summary>
		/// Gets the selected folder path; sets the folder selected initially.
		/// </summary>
		public string SelectedPath
		{
			get
			{
				FolderItemViewModel folder = FolderTree.SelectedItem as FolderItemViewModel;
				if (folder == null || folder.DataModel == null || folder.DataModel.Uri == null)
				{
					return null;
				}
				// Returns null when nothing is selected or the selection has no URI.
				return folder.DataModel.Uri.LocalPath;
			}

			set
			{
				BrowserViewModel browser = ((BrowserViewModel)layoutRoot.DataContext);
                // The path is only resolved here, and the view model uses the result as the
                // initial folder. It is null when the path can't be resolved.
                browser.InitialUri = FolderUriFromPath(value);
			}
		}

        public bool IsValidSelection
        {
            get { return (bool)GetValue(IsValidSelectionProperty); }
            set { SetValue(IsValidSelectionProperty, value); }
        }

        public bool ShowNewFolderButton
        {
            get { return ((BrowserViewModel)layoutRoot.DataContext).ShowNewFolderButton; }
            // Forwarded straight to the view model; nothing is stored in the window.
            set { ((BrowserViewModel)layoutRoot.DataContext).ShowNewFolderButton = value; }
        }
    }
}
