/*
 * Represents a shell folder by its absolute PIDL, enumerates its children through the shell's
 * IShellFolder and IEnumIDList interfaces, and reports later name changes in its file system
 * directory through a FileSystemWatcher. Populate binds a shell folder for the PIDL, starts the
 * watcher on a separate thread, then has ScanFolder turn each enumerated item into a
 * FileSystemFileData or a nested FileSystemFolderData with icons, passed on through a FileCache
 * built from the callback. A stop flag, set by the shared IPickerStopper or by Dispose, ends
 * scanning between items and disposes the watcher. Watcher events build child entries by name and
 * raise DataChanged.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Security.Permissions;
using Ellemex.Framework.Toolkit;
using Ellemex.Framework.Picker.DataLibrary;

namespace Ellemex.Framework.Picker.DataModel
{
    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
    [SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.UnmanagedCode)]
    [SecurityPermission(SecurityAction.InheritanceDemand, Flags=SecurityPermissionFlag.UnmanagedCode)]
    public class FileSystemFolderData : FileSystemFileData, INotifyFileDataChanged
    {
        /// <summary>
        /// Read and written only through ShallScanningStop under lockStopScanning, because the
        /// stopper, the scan loop and the watching thread can reach it from different threads.
        /// </summary>
        private bool bShallScanningStop = false;
        private IPickerStopper _stopper;
        /// <summary>
        /// Absolute PIDL of this folder, owned by this instance and freed in Dispose; an empty one
        /// makes CreateShellFolder return the desktop itself.
        /// </summary>
        private ItemIdentifierCollection _pidl = new ItemIdentifierCollection();
        private FileSystemWatcher fileSystemWatcher;
        private object lockStopScanning = new object();
        /// <summary>
        /// Serializes Populate so one folder is never enumerated by two scans at the same time.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Guards creation and disposal of fileSystemWatcher between the watching thread, stop
        /// requests and Dispose.
        /// </summary>
        private object lockFileSystemWatcher = new object();
        /// <summary>
        /// Returns the collection this folder owns; it is freed when the folder is disposed.
        /// </summary>
        public ItemIdentifierCollection PIDL
        {
            get
            {
                return _pidl;
            }
        }

        /// <summary>
        /// With no PIDL given, _pidl keeps its empty initial collection, so CreateShellFolder
        /// resolves this folder to the desktop.
        /// </summary>
        internal FileSystemFolderData(string displayName, IPickerStopper stopper)
            : base(displayName)
        {
            Stopper = stopper;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        internal FileSystemFolderData(string displayName, ItemIdentifierCollection pidl, IPickerStopper stopper)
            : base(displayName, RetrieveUri(pidl, true))
        {
            Stopper = stopper;
            _pidl = pidl;
            if (Uri != null)
            {
                string name = Uri.Segments.Last();
                string serviceKey = Uri.UnescapeDataString(name.TrimEnd(Path.AltDirectorySeparatorChar.ToString().ToCharArray()));
                if (serviceKey != displayName)
                {
                    Key = serviceKey;
                }
            }
        }

        /// <summary>
        /// Handler of the stopper's StopEvent: sets the flag that ends ScanFolder and
        /// StartWatching, then disposes any watcher.
        /// </summary>
        private void ForceStop()
        {
            ShallScanningStop = true;
            StopWatching();
        }

        /// <summary>
        /// Stops scanning and watching before the PIDL is freed, then sets Stopper to null, which
        /// unsubscribes ForceStop from the stopper.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Logger.Debug(1d);

            ForceStop();

            if (_pidl != null)
            {
                _pidl.Free();
            }
            Stopper = null;

            base.Dispose(disposing);

            Logger.Debug(2d);
        }

        /// <summary>
        /// Only ForceStop writes this, always with true, so once stopped the folder stays stopped:
        /// a later scan returns at its first item and StartWatching creates no watcher.
        /// </summary>
        private bool ShallScanningStop
        {
            get
            {
                bool stop;
                lock (lockStopScanning)
                {
                    stop = bShallScanningStop;
                }
                return stop;
            }
            set
            {
                lock (lockStopScanning)
                {
                    bShallScanningStop = value;
                }
            }
        }

        public override Boolean IsFolder
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Takes ownership of the enumerator pointer; each item's relative PIDL is freed after use
        /// whether the item is kept, skipped or the scan is stopped, and the FileCache is disposed
        /// on every exit.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ScanFolder(PopulateCallback callback, IntPtr itemsEnumPtr, IShellFolder shellFolder)
        {
            using (FileCache fileCache = new FileCache(callback))
            {
                // The typed wrapper holds its own reference, so the raw pointer's reference is
                // released right after.
                IEnumIDList itemsEnum = (IEnumIDList)Marshal.GetTypedObjectForIUnknown(itemsEnumPtr, typeof(IEnumIDList));
                Marshal.Release(itemsEnumPtr);

                // One STRRET buffer is allocated for the whole loop and reused by every
                // GetDisplayNameOf call.
                IntPtr ptrStrRet = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(NativeMethods.STRRET)));
                try
                {
                    if (itemsEnum != null)
                    {
                        int itemsFetched;
                        IntPtr itemPidl;
                        // The 'next' call will be very slow if the folder is not prepared to enumerate the next item, 
                        // e.g. still scanning. Currently we can't cancel it.
                        while (itemsEnum.Next(1, out itemPidl, out itemsFetched) == 0
                                   && itemsFetched == 1)
                        {
                            try
                            {
                                // Checked once per item, so a stop takes effect between items; the
                                // return still runs both finally blocks and disposes the cache.
                                if (ShallScanningStop)
                                    return;

                                Marshal.WriteInt32(ptrStrRet, 0, 0); // Should always set uType to STRRET_WSTR 

                                // In: the attributes asked for; out: GetAttributesOf leaves set
                                // only those that hold for the item.
                                NativeMethods.SFGAO attribInOut = NativeMethods.SFGAO.CANMONIKER | NativeMethods.SFGAO.FILESYSANCESTOR
                                    | NativeMethods.SFGAO.FILESYSTEM | NativeMethods.SFGAO.FOLDER;

                                int hr = shellFolder.GetAttributesOf(1, new IntPtr[] { itemPidl }, ref attribInOut);
                                // Items whose attributes can't be read are skipped, but their PIDL
                                // is still freed below.
                                if (hr == 0)
                                {
                                    bool isEntry = (attribInOut & NativeMethods.SFGAO.CANMONIKER) != 0;
                                    bool isFileSystem = (attribInOut & NativeMethods.SFGAO.FILESYSTEM) != 0;
                                    bool isFolder = (attribInOut & NativeMethods.SFGAO.FOLDER) != 0;
                                    // Joins this folder's absolute PIDL with the item's relative
                                    // one; SHGetFileInfo and RetrieveUri are given this combined
                                    // PIDL.
                                    ItemIdentifierCollection itemPidlCollection =
                                        new ItemIdentifierCollection(ItemIdentifierCollection.ILCombine(
                                                                         this._pidl.Ptr, itemPidl));
                                    NativeMethods.SHFILEINFO info = new NativeMethods.SHFILEINFO();
                                    // With SYSICONINDEX the return value is the system image list
                                    // handle, used with info.iIcon to fetch the closed icon.
                                    IntPtr imageList = NativeMethods.SHGetFileInfo(itemPidlCollection.Ptr,
                                                                                 NativeMethods.FILE_ATTRIBUTE.NORMAL,
                                                                                 ref info,
                                                                                 Marshal.SizeOf(info),
                                        NativeMethods.SHGFI.DISPLAYNAME | NativeMethods.SHGFI.PIDL | NativeMethods.SHGFI.SMALLICON
                                            | NativeMethods.SHGFI.SYSICONINDEX);

                                    FileSystemFileData newData = null;
                                    // Non-folders and items with CANMONIKER become plain file
                                    // entries; a folder without CANMONIKER becomes a nested
                                    // FileSystemFolderData only if it has FILESYSANCESTOR, and is
                                    // otherwise skipped with newData left null.
                                    if (!isFolder || isEntry)
                                    {
                                        string displayName = null;
                                        // FORPARSING is added only for file system items, so they
                                        // get a parsing name relative to this folder; if this call
                                        // or StrRetToBuf fails, the name from SHGetFileInfo is
                                        // used instead.
                                        if (shellFolder.GetDisplayNameOf(itemPidl, NativeMethods.SHGNO.INFOLDER | (isFileSystem ? NativeMethods.SHGNO.FORPARSING : 0), ptrStrRet) == 0)
                                        {
                                            StringBuilder buf = new StringBuilder(260);
                                            if (NativeMethods.StrRetToBuf(ptrStrRet, itemPidl, buf, 260) == 0)
                                            {
                                                displayName = buf.ToString();
                                            }
                                        }
                                        newData = new FileSystemFileData(displayName ?? info.szDisplayName, RetrieveUri(itemPidlCollection, false));
                                    }
                                    else if ((attribInOut & NativeMethods.SFGAO.FILESYSANCESTOR) == (NativeMethods.SFGAO.FILESYSANCESTOR))
                                    {
                                        // The child takes the combined PIDL and the same stopper,
                                        // so one stop reaches every folder built from this scan.
                                        newData = new FileSystemFolderData(info.szDisplayName, itemPidlCollection, _stopper);
                                    }

                                    if (newData != null)
                                    {
                                        newData.SmallIcon = IconCache.GetIcon(imageList, info.iIcon);
                                        // Asks again with OPENICON for the open-state icon index;
                                        // info is overwritten, and only its iIcon is read from
                                        // here on.
                                        imageList = NativeMethods.SHGetFileInfo(itemPidlCollection.Ptr, NativeMethods.FILE_ATTRIBUTE.NORMAL, ref info, Marshal.SizeOf(info), NativeMethods.SHGFI.OPENICON | NativeMethods.SHGFI.PIDL | NativeMethods.SHGFI.SMALLICON | NativeMethods.SHGFI.SYSICONINDEX);
                                        newData.SmallIconOpen = IconCache.GetIcon(imageList, info.iIcon);
                                        fileCache.Add(newData);
                                    }
                                    // Only a folder keeps its absolute PIDL; for files and skipped
                                    // items it is freed here.
                                    if (!(newData is FileSystemFolderData))
                                    {
                                        itemPidlCollection.Free();
                                    }
                                }
                            }
                            finally
                            {
                                // The relative PIDL returned by Next is freed here on every path
                                // through the loop body.
                                Marshal.FreeCoTaskMem(itemPidl);
                            }
                        }
                    }
                }
                finally
                {
                    Marshal.FreeCoTaskMem(ptrStrRet);
                    // Releases the enumerator wrapper once the loop ends or is stopped.
                    Marshal.ReleaseComObject(itemsEnum);
                }
            }
        }

        public override String ToString()
        {
            // Example: a folder named Docs gives "Docs <FileSystemFolderData>"; a derived type
            // shows its own type name.
            return this.DisplayName + " <" + this.GetType().Name + ">";
        }

        /// <summary>
        /// Runs under _lock. If binding the shell folder fails it only traces and the callback
        /// receives nothing; otherwise folders, non-folders and hidden items are enumerated.
        /// </summary>
        public override void Populate(PopulateCallback callback)
        {
            lock (_lock)
            {
                IShellFolder shellFolder = CreateShellFolder();
                if (shellFolder == null)
                {
                    Trace.Fail("Error creating shell folder", TraceHelper.CurrentCallFrame);
                }
                else
                {
                    NativeMethods.SHCONTF grfFlags = NativeMethods.SHCONTF.FOLDERS | NativeMethods.SHCONTF.NONFOLDERS | NativeMethods.SHCONTF.INCLUDEHIDDEN;
                    IntPtr itemsEnumPtr = IntPtr.Zero;
                    int hr = shellFolder.EnumObjects(IntPtr.Zero, grfFlags, out itemsEnumPtr);
                    if (hr == 0 && itemsEnumPtr != IntPtr.Zero)
                    {
                        // The watcher is built on its own thread, so its setup does not hold up
                        // the scan that follows.
                        StartWatchingAsync();
                        ScanFolder(callback, itemsEnumPtr, shellFolder);
                    }

                    // Released on both outcomes; ScanFolder has already released the enumerator.
                    Marshal.ReleaseComObject(shellFolder);
                }
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        private static Uri RetrieveUri(ItemIdentifierCollection pidl, bool isFolder)
        {
            StringBuilder p = new StringBuilder(260);
            if (NativeMethods.SHGetPathFromIDList(pidl.Ptr, p))
            {
                try
                {
                    string pathStr = p.ToString();
                    if(isFolder && !pathStr.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    {
                        p.Append(Path.DirectorySeparatorChar);
                        pathStr = p.ToString();
                    }
                    return new Uri(pathStr);
                }
                catch (UriFormatException e)
                {
                    // A path the Uri class rejects is passed to Assert and the method falls
                    // through to return null.
                    e.Assert();
                }
            }
            return null;
        }

        /// <summary>
        /// Parses a child name relative to this folder and returns a relative PIDL owned by the
        /// caller, or IntPtr.Zero.
        /// </summary>
        internal IntPtr ObtainChildPidl(string name, out bool isFolder)
        {
            IShellFolder shellFolder = CreateShellFolder();
            isFolder = false;
            if (shellFolder == null)
                return IntPtr.Zero;

            uint dwAttributes = 0;
            IntPtr childPidlPtr = IntPtr.Zero;
            // Same mask as in ScanFolder; on success the FOLDER bit of the returned attributes
            // decides isFolder.
            NativeMethods.SFGAO attrib = NativeMethods.SFGAO.CANMONIKER | NativeMethods.SFGAO.FILESYSANCESTOR
               | NativeMethods.SFGAO.FILESYSTEM | NativeMethods.SFGAO.FOLDER;

            // The name is parsed relative to this folder; the shell folder is released on both
            // outcomes.
            if (shellFolder.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, name, ref dwAttributes, out childPidlPtr, ref attrib) == 0)
            {
                isFolder = (attrib & NativeMethods.SFGAO.FOLDER) != 0;
                Marshal.ReleaseComObject(shellFolder);
                return childPidlPtr;
            }
            else
            {
                Marshal.ReleaseComObject(shellFolder);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// The caller owns the returned wrapper and must release it, as CreateShellFolder does.
        /// </summary>
        internal IShellFolder GetDesktopFolder()
        {
            IShellFolder psf = null;
            IntPtr shellFolderPtr = IntPtr.Zero;
            int hr = NativeMethods.SHGetDesktopFolder(out shellFolderPtr);

            if (0 != hr)
            {
                Trace.Fail(String.Format(CultureInfo.InvariantCulture,
                        "SHGetDesktopFolder failed! hr = {0:X}",
                        hr));
            }

            psf = ((IShellFolder)Marshal.GetTypedObjectForIUnknown(shellFolderPtr,
                                                                 typeof(IShellFolder)));
            // The typed wrapper keeps its own reference, so the out pointer's reference is
            // released here.
            Marshal.Release(shellFolderPtr);

            return psf;
        }

        internal IShellFolder CreateShellFolder()
        {
            IShellFolder psf;
            IShellFolder psfDesktop = GetDesktopFolder();
            // An empty PIDL means this folder is the desktop, so the desktop wrapper itself is
            // returned and the caller owns it.
            if (ItemIdentifierCollection.IsEmpty(_pidl.Ptr))
            {
                psf = psfDesktop;
            }
            else
            {
                IntPtr shellFolderPtr = IntPtr.Zero;
                // Binds from the desktop because _pidl is absolute; the desktop wrapper is not
                // needed once the bind has run.
                int hr = psfDesktop.BindToObject(_pidl.Ptr, IntPtr.Zero, ref NativeMethods.IID_IShellFolder,
                                                 out shellFolderPtr);
                Marshal.ReleaseComObject(psfDesktop);
                if (0 != hr)
                {
                    Trace.Fail(String.Format(CultureInfo.InvariantCulture,
                                             "BindToObject failed! hr = {0:X}",
                                             hr));
                    // Null tells Populate and ObtainChildPidl that no folder is available.
                    psf = null;
                }
                else
                {
                    psf =
                        (IShellFolder)
                        Marshal.GetTypedObjectForIUnknown(shellFolderPtr, typeof (IShellFolder));
                    Marshal.Release(shellFolderPtr);
                }
            }
            return psf;
        }

        /// <summary>
        /// Starts a watcher only for file-based Uris; the unlocked null check is a quick filter
        /// that StartWatching repeats under the lock. Each call that passes starts a new
        /// below-normal-priority thread.
        /// </summary>
        private void StartWatchingAsync()
        {
            if (fileSystemWatcher == null && Uri != null && Uri.IsFile)
            {
                var watchingThread = new Thread(StartWatching)
                                         {
                                             Priority = ThreadPriority.BelowNormal
                                         };
                watchingThread.Start();
            }
        }

        private void StartWatching()
        {
            lock (lockFileSystemWatcher)
            {
                try
                {
                    // Checked again under the lock because several populates can each start a
                    // watching thread, and a folder stopped meanwhile is not watched any more.
                    if (fileSystemWatcher == null && Uri != null && !ShallScanningStop)
                    {
                        fileSystemWatcher = new FileSystemWatcher(Uri.LocalPath);
                        fileSystemWatcher.Created += fileSystemWatcher_Created;
                        fileSystemWatcher.Deleted += fileSystemWatcher_Deleted;
                        fileSystemWatcher.Renamed += fileSystemWatcher_Renamed;
                        fileSystemWatcher.Error += fileSystemWatcher_Error;

                        // Only file and directory name changes of direct children are reported,
                        // matching the Created, Deleted and Renamed handlers; content changes are
                        // not watched.
                        fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName;
                        fileSystemWatcher.IncludeSubdirectories = false;
                        fileSystemWatcher.EnableRaisingEvents = true;
                    }
                    // A stop that came while the watcher was being built found none to dispose.
                    if (ShallScanningStop)
                    {
                        // StopWatching takes lockFileSystemWatcher again on this same thread,
                        // which Monitor allows because it is reentrant.
                        StopWatching();
                    }
                }
                catch (Exception exc)
                {
                    StopWatching();
                    // ArgumentException and FileNotFoundException, such as for a directory that
                    // does not exist, end watching quietly; any other exception is asserted and
                    // rethrown on the watching thread.
                    if (!(exc is ArgumentException) && !(exc is FileNotFoundException))
                    {
                        exc.Assert();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The outer check skips the lock when there is no watcher; the inner one keeps two
        /// concurrent stops from disposing it twice.
        /// </summary>
        private void StopWatching()
        {
            if (fileSystemWatcher != null)
            {
                lock (lockFileSystemWatcher)
                {
                    if (fileSystemWatcher != null)
                    {
                        fileSystemWatcher.Dispose();
                        fileSystemWatcher = null;
                    }
                }
            }
        }
        /// <summary>
        /// Builds the entry for a child named by a watcher event, or null if the shell can't parse
        /// the name. The relative PIDL is freed once combined; a folder keeps the combined PIDL,
        /// while a file frees it after its Uri is taken.
        /// </summary>
        private IFile GetChild(string name)
        {
            bool isFolder;
            IntPtr p = ObtainChildPidl(name, out isFolder);
            if (p != IntPtr.Zero)
            {
                ItemIdentifierCollection pidlCollection = new ItemIdentifierCollection(ItemIdentifierCollection.ILCombine(this._pidl.Ptr, p));
                Marshal.FreeCoTaskMem(p);
                if (isFolder)
                {
                    return new FileSystemFolderData(name, pidlCollection, _stopper);
                }
                else
                {
                    FileSystemFileData file = new FileSystemFileData(name, RetrieveUri(pidlCollection, false));
                    pidlCollection.Free();
                    return file;
                }
            }
            return null;
        }

        /// <summary>
        /// FileSystemWatcher raises these handlers on its own worker threads, so DataChanged
        /// subscribers run off the populating thread. Created gives Added with the new item and no
        /// old name.
        /// </summary>
        private void fileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            DoRaiseDataChanged(new FileDataChangedEventArgs(FileDataChangedReason.Added, null, GetChild(e.Name)));
        }

        private void fileSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            // Deleted carries only the name; no item is built for it.
            DoRaiseDataChanged(new FileDataChangedEventArgs(FileDataChangedReason.Deleted, e.Name, null));
        }

        private void fileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            // Renamed carries the old name and an entry built from the new name.
            DoRaiseDataChanged(new FileDataChangedEventArgs(FileDataChangedReason.Renamed, e.OldName, GetChild(e.Name)));
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        private void fileSystemWatcher_Error(object sender, ErrorEventArgs e)
        {
            // Errors are only traced; the watcher is neither disposed nor restarted here.
            Trace.Fail("FileSystemWatcher error", e.GetException().Message +  "@" + TraceHelper.CurrentCallFrame);
        }

        public event EventHandler<FileDataChangedEventArgs> DataChanged;

        /// <summary>
        /// The handler is read once into a local copy, so an unsubscribe on another thread cannot
        /// make it null between the check and the call.
        /// </summary>
        private void DoRaiseDataChanged(FileDataChangedEventArgs e)
        {
            EventHandler<FileDataChangedEventArgs> handler = DataChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Moves the ForceStop subscription from the old stopper to the new one; null only
        /// detaches.
        /// </summary>
        private IPickerStopper Stopper
        {
            set
            {
                if (_stopper != null)
                {
                    _stopper.StopEvent -= ForceStop;
                }
                _stopper = value;
                if (value != null)
                {
                    value.StopEvent += ForceStop;
                }
            }
        }
    }
}
