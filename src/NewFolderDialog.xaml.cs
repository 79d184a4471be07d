/*
 * Dialog that creates a folder with the typed name under a given parent folder. On success it
 * closes with DialogResult true. On a file-system error it stays open and shows the error message
 * until the name is edited.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using Ellemex.Framework.UXLibrary.Controls;

namespace Ellemex.Framework.Picker
{
	public partial class NewFolderDialog : ToolWindow
	{
		private string _ParentFolder;

		public NewFolderDialog(string ParentFolder)
		{
			this._ParentFolder = ParentFolder;
			InitializeComponent();
		}

		private void OnOK(object sender, RoutedEventArgs e)
		{
            Exception NewException = null;
            try
            {
                // A rooted name makes Path.Combine ignore the parent folder, and CreateDirectory
                // does not fail when the folder already exists.
                string Path = System.IO.Path.Combine(_ParentFolder, FolderName.Text);
                Directory.CreateDirectory(Path);
            }
            catch (ArgumentException AE) { NewException = AE; }
            catch (DirectoryNotFoundException DNF){ NewException = DNF;}
            catch (PathTooLongException PTL){NewException = PTL;}
            catch (IOException IOE){NewException = IOE;}
            catch (UnauthorizedAccessException UAE) {NewException = UAE;}
            catch (NotSupportedException NSE) {NewException = NSE;}
			// Only the exception types caught above are shown in the dialog; any other exception
			// propagates.
			if (NewException == null)
			{
				DialogResult = true;
				Close();
				return;
			}
            ErrorText.Text = NewException.Message;
            ErrorText.Visibility = Visibility.Visible;
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
			// Closing without setting DialogResult makes ShowDialog return false.
			Close();
		}

		#region IsValidFolderName property

		public static readonly DependencyProperty IsValidFolderNameProperty = DependencyProperty.Register("IsValidFolderName", typeof(bool), typeof(NewFolderDialog) );
		public bool IsValidFolderName
		{
			get { return (bool)GetValue(IsValidFolderNameProperty); }
			set { SetValue(IsValidFolderNameProperty, value); }
		}
        #endregion

        /// <summary>
        /// The name counts as valid whenever it is non-empty, and any edit hides the previous
        /// error.
        /// </summary>
        private void FolderName_TextChanged(object sender, TextChangedEventArgs e)
        {
            IsValidFolderName = FolderName.Text.Length > 0;
            ErrorText.Visibility = Visibility.Collapsed;

        }
	}
}
