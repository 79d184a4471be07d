namespace Ellemex.Framework.Picker.ViewModels
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Threading;
  using Ellemex.Framework.Picker.DataModel;
  using Ellemex.Framework.Picker.DataLibrary;
  using Ellemex.Framework.Toolkit.TreeProvider;

  /// <summary>
  /// The master ViewModel.
  /// </summary>
  public class BrowserViewModel : ViewModelBase, IPickerStopper
  {
    /// <summary>
    /// Holds the most recently constructed instance so the static WorkerCounterCallback can reach a
    /// dispatcher; a second instance replaces the first.
    /// </summary>
    private static BrowserViewModel _browser;

    public void ExpandFolderAsync(FolderItemViewModel folder)
    {
      // Queued at ApplicationIdle so the expansion runs after pending layout and binding work, not
      // inside the caller's stack.
      Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)delegate
      {
        folder.IsExpanded = true;
      });
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public BrowserViewModel()
    {
      _browser = this;
      this.ShowNewFolderButton = true;
      this.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(BrowserViewModel_PropertyChanged);
      // The desktop root is built at idle priority so the constructor returns before any shell
      // calls; if the desktop PIDL can't be obtained the tree stays empty.
      this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)delegate
      {
        IntPtr pidlDesktop = IntPtr.Zero;
        if (NativeMethods.SHGetSpecialFolderLocation(IntPtr.Zero, NativeMethods.CSIDL.DESKTOP, out pidlDesktop) != 0)
          return;

        // The list returned by CreateViewModelTree is added as one child collection of the
        // composite, so index 0 is the desktop folder itself.
        this._fileSystemTree.Content.Add(CreateViewModelTree(new FileSystemFolderData("Desktop", new ItemIdentifierCollection(pidlDesktop), this)));

        CurrentFolder = _fileSystemTree[0];
        ExpandFolderAsync(_fileSystemTree[0]);        
      });
    }

   
    /// <summary>
    /// Returns the folder's FoldersTree rather than the folder, so the root and its subfolders
    /// appear as one flat list.
    /// </summary>
    private IList CreateViewModelTree(IFile fileData)
    {

      FolderItemViewModel folderVM = new FolderItemViewModel(this, new FolderItemDataModel(fileData));

      return folderVM.FoldersTree;
    }

    /// <summary>
    /// Invoked when the application is closing in a controlled manner.
    /// </summary>
    public event StopEventHandler StopEvent;

    /// <summary>
    /// Requests a cancellation of any updates or inserts in progress.
    /// </summary>
    public void OnStop()
    {
      // signal that processing must stop
      if (StopEvent != null)
        this.StopEvent();
    }

    /// <summary>
    /// Gets or sets an object that filters items by path.
    /// </summary>
    public INodeFilter Filter
    {
      get { return _filter; }
      set { _filter = value; }
    }
    private INodeFilter _filter; // file system filter for populating the tree

    /// <summary>
    /// Gets the master tree of folders root in the Desktop.
    /// </summary>
    public IList<FolderItemViewModel> FileSystemTree
    {
      get { return _fileSystemTree; }
    }

    ObservableCompositeCollection<FolderItemViewModel> _fileSystemTree = new ObservableCompositeCollection<FolderItemViewModel>();

    internal ListBox FolderTree
    {
      get;set;
    }

    /// <summary>
    /// Walks up the path to the desktop root.
    /// </summary>
    IEnumerable<FolderItemViewModel> ReversePath
    {
      get
      {
        // Yields from the current folder up to the root; empty when no folder is current.
        for (FolderItemViewModel item = this.CurrentFolder; item != null; item = item.Parent)
        {
          yield return item;
        }
      }
    }

    /// <summary>
    /// Walks down the path from the desktop root.
    /// </summary>
    public IEnumerable<FolderItemViewModel> Path
    {
      get
      {
        return this.ReversePath.Reverse<FolderItemViewModel>();
      }
    }

    #region "CurrentFolder" Property

    /// <summary>
    /// Gets the current Folder.
    /// </summary>
    public FolderItemViewModel CurrentFolder
    {
      get { return _currentFolder; }
      set
      {
        // Setting the same folder again does nothing, so no close/open, ShowInTree or notification
        // happens.
        if (_currentFolder != value)
        {
          // the current folder will be closed
          if (_currentFolder != null)
          {
            _currentFolder.IsOpen = false;
          }


          // the CurrentFolder prop is about being the folder where the contents are being
          // shown.
          if (value == null)
          {
            // pick up the first unexpanded folder in the path
            foreach (FolderItemViewModel parent in this.Path)
            {
              if (!parent.IsExpanded)
              {
                _currentFolder = parent;
                break;
              }
            }
          }
          else
          {
            _currentFolder = value;
          }

          // the new current folder is going to be open
          _currentFolder.IsOpen = true;

          _currentFolder.ShowInTree();

          // Notification is deferred and restarted on every change, so rapid changes raise a
          // single CurrentFolder notification 400 ms after the last one.
          this._InitDelayedCurrentFolderChangedNotification();
        }
      }
    }
    FolderItemViewModel _currentFolder;

private void _InitDelayedCurrentFolderChangedNotification()
{
if ((this.delayedTimer == null))
{
this.delayedTimer = new System.Windows.Threading.DispatcherTimer();
this.delayedTimer.Tick += new System.EventHandler(this.delayedTimer_Tick);
}
		// Resetting Interval and calling Start again restarts the countdown, which gives the
		// debounce.
		this.delayedTimer.Interval = System.TimeSpan.FromMilliseconds(400);
this.delayedTimer.Start();
}
		private void delayedTimer_Tick(object sender, System.EventArgs e)
{
if ((this.delayedTimer != null))
{
this.delayedTimer.Stop();
}
// Raising this triggers BrowserViewModel_PropertyChanged, which starts population and raises Path.
this.DoRaisePropertyChanged("CurrentFolder");
}
		private void _InitDelayedCurrentFolderContentChangedNotification()
{
if ((this.delayedContentTimer == null))
{
this.delayedContentTimer = new System.Windows.Threading.DispatcherTimer();
this.delayedContentTimer.Tick += new System.EventHandler(this.delayedContentTimer_Tick);
}
		this.delayedContentTimer.Interval = System.TimeSpan.FromMilliseconds(200);
this.delayedContentTimer.Start();
}
		private void delayedContentTimer_Tick(object sender, System.EventArgs e)
{
if ((this.delayedContentTimer != null))
{
this.delayedContentTimer.Stop();
}
}

		System.Windows.Threading.DispatcherTimer delayedTimer;
		System.Windows.Threading.DispatcherTimer delayedContentTimer;
private static int s_WorkerCounter = 0;
		/// <summary>
		/// Increment must be +1 or -1; the count is adjusted on the UI thread, and the cursor shows
		/// AppStarting while any work is counted.
		/// </summary>
		public static void WorkerCounterCallback(int Increment)
{
if (((Increment != 1) 
			&& (Increment != -1)))
{
throw new System.Exception("Invalid increment value");
}

// Requires a constructed BrowserViewModel; callers on worker threads are marshalled to its
// dispatcher.
_browser.Dispatcher.BeginInvoke((Action)delegate ()
      {
s_WorkerCounter += Increment;
_browser.Cursor = ((s_WorkerCounter > 0)
								? System.Windows.Input.Cursors.AppStarting
								: System.Windows.Input.Cursors.Arrow);
});

}

#endregion
      
#region "Cursor" Property

/// <summary>
/// Gets/sets the property.
/// </summary>
public System.Windows.Input.Cursor Cursor
{
get
{
return ((System.Windows.Input.Cursor)(this.GetValue(CursorProperty)));
}
set
{
this.SetValue(CursorProperty, value);
}
}
      
/// <summary>
/// Registers the Cursor property with WPF.
/// </summary>
		public static readonly System.Windows.DependencyProperty CursorProperty = System.Windows.DependencyProperty.Register("Cursor", typeof(System.Windows.Input.Cursor), typeof(BrowserViewModel), new System.Windows.UIPropertyMetadata(System.Windows.Input.Cursors.Arrow));
#endregion

private void BrowserViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
{
if ((e.PropertyName == "CurrentFolder"))
{
if ((CurrentFolder != null))
{
// Population starts only after the delayed notification, not on every intermediate CurrentFolder
// change.
CurrentFolder.DataModel.BeginPopulate();
}
DoRaisePropertyChanged("Path");
}
}

internal void SelectFolder(FolderItemViewModel folder)
{
FolderTree.SelectedItem = folder;
// The container is null when the item has not been generated yet, so focus is only moved when it
// exists.
ListBoxItem currContainer = (ListBoxItem)FolderTree.ItemContainerGenerator.ContainerFromItem(folder);
if (currContainer != null)
currContainer.Focus();
}

internal bool IsPartOfPath(FolderItemViewModel value)
{
foreach (FolderItemViewModel fi in ReversePath)
if (fi == value)
return true;
return false;
}

internal event EventHandler<FindFolderEventArgs> FindFolderBroadcast;

/// <summary>
/// This is called when Uri is set. The drive and the content that is listed on the right
/// change accordingly.
/// </summary>
internal FolderItemViewModel FindFolder(Uri uri, out string unmatchedPart)
{
unmatchedPart = string.Empty;
FindFolderEventArgs eArgs = new FindFolderEventArgs(uri);
if(FindFolderBroadcast !=null)
FindFolderBroadcast(this,eArgs);
unmatchedPart = eArgs.UnmatchedPart;
return eArgs.Folder;

}

public Uri InitialUri
{get;set;
}

 #region "ShowNewFolderButton" Property

/// <summary>
/// Gets/sets the property.
/// </summary>
public bool ShowNewFolderButton
{
get
{
return ((bool)(this.GetValue(ShowNewFolderButtonProperty)));
}
set
{
this.SetValue(ShowNewFolderButtonProperty, value);
}
}
      
/// <summary>
/// Registers the ShowNewFolderButton property with WPF.
/// </summary>
public static readonly System.Windows.DependencyProperty ShowNewFolderButtonProperty = System.Windows.DependencyProperty.Register("ShowNewFolderButton", typeof(bool), typeof(BrowserViewModel));
#endregion
}
}
