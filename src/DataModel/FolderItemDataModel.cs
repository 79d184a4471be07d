/*
 * Holds a folder's child items in an observable collection and fills it from the wrapped IFile,
 * either on the calling thread or on a background thread. Rename, delete and add notifications
 * from the data keep it up to date, always through the dispatcher captured at construction. State
 * goes from Open to Populating to Ready; setting Aborted ends a background fill after its next
 * batch.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ellemex.Framework.Picker.DataLibrary;
using Ellemex.Framework.Picker.ViewModels;

namespace Ellemex.Framework.Picker.DataModel
{
    /// <summary>
    /// Represents folder information in UI
    /// </summary>
    public class FolderItemDataModel : FileItemDataModel
    {

        private FolderItemState state;
        private readonly ObservableCollection<FileItemDataModel> _children =
            new ObservableCollection<FileItemDataModel>();

        /// <summary>
        /// Throws for non-folder data. It subscribes to change notifications when the data offers
        /// them, and keeps a PIDL only for FileSystemFolderData, so PIDL is null otherwise.
        /// </summary>
        public FolderItemDataModel(IFile fileData) : base(fileData)
        {
            if (!fileData.IsFolder)
            {
                throw new ArgumentException("Folder data expected", "fileData");
            }

            var changedNotificationHelper = fileData as INotifyFileDataChanged;
            if (changedNotificationHelper != null)
            {
                changedNotificationHelper.DataChanged += fileData_Changed;
            }
            var fileSystemFolderData = fileData as FileSystemFolderData;
            if (fileSystemFolderData != null)
                _pidl = fileSystemFolderData.PIDL;
        }
		
		private ItemIdentifierCollection _pidl;
		public ItemIdentifierCollection PIDL
        {
            get
            {
                return _pidl;
            }
        }

        public ObservableCollection<FileItemDataModel> Children
        {
            get { return _children; }
        }

        public FolderItemState State
        {
            get { return state; }
			set
			{
				if (value != state)
				{
					state = value;
					DoRaisePropertyChanged("State");
				}
			}
        }

		private void fileData_Changed(Object sender, FileDataChangedEventArgs e)
        {
			try
			{
				// Each case queues its work on the UI dispatcher at idle priority, so the
				// collection is only changed on the thread that owns it.
				switch (e.Reason)
				{
					case FileDataChangedReason.Renamed:
						Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
						{
							// If no child has the old key, First throws, index stays at Count and
							// the replacement is appended. Otherwise the replacement takes the
							// removed item's place.
							Int32 index = _children.Count;
							try
							{
								var item = _children.First(item_ => item_.Key == e.Key);
								index = _children.IndexOf(item);
								_children.RemoveAt(index);
							}
							catch (InvalidOperationException ex)
							{
								ex.Assert();
							}

							if (e.NewObject != null)
							{
								_children.Insert(index, Create(e.NewObject));
							}
							else
							{
								System.Diagnostics.Trace.Fail("Invalid argument");
							}
						}
						));
						break;

					case FileDataChangedReason.Deleted:
						Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
						{
							// A delete for a key that is not in the list is ignored.
							try
							{
								var item = _children.First(item_ => item_.Key == e.Key);
								_children.Remove(item);
							}
							catch (InvalidOperationException) { }
						}
						));
						break;
					case FileDataChangedReason.Added:
						Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
						{
							// Adds are dropped while a fill is running or while the folder is
							// invalid.
							if (State == FolderItemState.Populating || State == FolderItemState.Invalid)
							{
								System.Diagnostics.Trace.Fail("Invalid state");
								return;
							}
							if (e.NewObject != null)
							{
								_children.Add(Create(e.NewObject));
							}
						}
						));
						break;
					default:
						System.Diagnostics.Trace.TraceError("Unintelligible notification!");
						break;
				}
			}
			catch (Exception ex)
			{
				ex.Assert();
				throw;
			}
        }

        /// <summary>
        /// Starts a background fill only from Open; in any other state the call does nothing.
        /// </summary>
        public void BeginPopulate()
        {
            if (State == FolderItemState.Open)
            {
                State = FolderItemState.Populating;

                Thread populatingThread = new Thread(PopulatingThreadRoutine);
                // The thread uses the apartment state the data asks for, which is STA for
                // FileSystemFileData.
                populatingThread.SetApartmentState(Data.WorkApartmentState);
                populatingThread.Start(null);
            }
        }

        /// <summary>
        /// Like BeginPopulate, but the data source runs on the calling thread and the call returns
        /// once it is done.
        /// </summary>
        public void Populate()
        {
            if (State == FolderItemState.Open)
            {
                State = FolderItemState.Populating;
                Data.Populate(PopulateCallback);
                state = FolderItemState.Ready;
            }
        }

        public void AbortPopulating() { State = FolderItemState.Aborted; }


		private void AlterWorkers(int Increment)
		{
			BrowserViewModel.WorkerCounterCallback(Increment);
		}

		private static object _lock = new object();

        private void PopulatingThreadRoutine(object threadParam)
        {
			// The lock is static, so the populating threads of all folders run one at a time.
			lock (_lock)
			{
				try
				{
					AlterWorkers(1);
					Data.Populate(PopulateCallback);
					// Ready is set on the UI thread after every batch has been delivered.
					Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
					{
						State = FolderItemState.Ready;
					}
					));

				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception ex)
				{
					ex.Assert();
					throw;
				}
				finally
				{
					// The worker count goes back down even when the thread was aborted or failed.
					AlterWorkers(-1);
				}
			}
        }

        /// <summary>
        /// Invoke blocks until the batch is in the collection, and only then does the abort check
        /// run on the populating thread. Aborting there ends the fill, and PopulatingThreadRoutine
        /// swallows the resulting ThreadAbortException.
        /// </summary>
        private void PopulateCallback(System.Collections.Generic.IEnumerable<IFile> files)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                foreach (var childItem in files)
                {
                    _children.Add(Create(childItem));
                }
            }
            ));
            if (state == FolderItemState.Aborted)
                System.Threading.Thread.CurrentThread.Abort();
        }

        #region Debug Routines
        /// <summary>
        /// Debug-only counter; calls to ChangePopulatingThreadsCount are removed from release
        /// builds.
        /// </summary>
        static Int32 threadsCount;
        [Conditional("DEBUG")]
        private static void ChangePopulatingThreadsCount(Int32 value)
        {
            threadsCount += value;
            System.Diagnostics.Trace.TraceInformation("Active populating threads count {0}", threadsCount);
        }
        #endregion
    }
}
