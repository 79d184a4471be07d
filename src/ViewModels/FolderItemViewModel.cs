/*
 * Wraps a folder data model as a tree-view node, mirroring the data model's children into separate
 * folder and file view models. It keeps _foldersTree, a composite whose first part is the folder
 * itself, followed by the child folders' own trees while expanded. Expanding adds existing
 * subfolders in sorted order and starts populating; collapsing trims the tree back to the folder
 * alone. Added children pass through the owner's Filter and, while expanded, may select or expand
 * the folder leading to the owner's InitialUri. FindFolder walks a path through subfolder keys,
 * and the top folders that have a Uri answer the owner's FindFolderBroadcast with their best
 * match.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Ellemex.Framework.Picker.DataLibrary;
using Ellemex.Framework.Picker.DataModel;

namespace Ellemex.Framework.Picker.ViewModels
{
    public class FolderItemViewModel : FileItemViewModel
    {
        #region Properties.

        /// <summary>
        /// Every child folder that passes the filter is listed here; it also gets a node in
        /// _foldersTree, but only while this folder is expanded.
        /// </summary>
        ObservableCollection<FolderItemViewModel> _subfolders = new ObservableCollection<FolderItemViewModel>();
        ObservableCollection<FileItemViewModel> _files = new ObservableCollection<FileItemViewModel>();
        /// <summary>
        /// Combines _files and _subfolders into one observable list; it is rebuilt together with
        /// them when the data model resets.
        /// </summary>
        ObservableCompositeCollection<FileItemViewModel> _children;
        /// <summary>
        /// Part 0 of Content is this folder; while expanded, parts 1 and on are the child folders'
        /// own trees, so the flattened list is the visible hierarchy.
        /// </summary>
        ObservableCompositeCollection<FolderItemViewModel> _foldersTree;
        bool _isExpanded = false;
        BrowserViewModel _owner;
        /// <summary>
        /// Cleared after the first child folder is auto-expanded toward the owner's InitialUri and
        /// never set again, so each folder auto-expands at most one child.
        /// </summary>
        bool _isAutoExpand = true;

        /// <summary>
        /// Flag indicating if item request is active
        /// Controls (N)FolderBox IsOpen property
        /// </summary>
        bool isOpen = false;

        #endregion

        #region Constructors & Destructors.

        /// <summary>
        /// FindFolder splits relative URIs at '/', the alternate directory separator.
        /// </summary>
        static FolderItemViewModel()
        {
            FolderItemViewModel.uriSegmentSplitter = Path.AltDirectorySeparatorChar.ToString().ToCharArray();
        }

        /// <summary>
        /// Creates a root folder: the private constructor runs with no parent, leaving Level 0, and
        /// Owner is set afterwards, which subscribes to FindFolderBroadcast when this folder has a
        /// Uri. Throws ArgumentNullException on a null owner.
        /// </summary>
        public FolderItemViewModel(BrowserViewModel owner, FileItemDataModel dataModel) : this(dataModel, null)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            Owner = owner;
        }

        /// <summary>
        /// Shared by the root and by the child folders created in DataModel_ChildrenChanged; a
        /// child takes its parent's level plus one and its parent's owner. Rejects data models that
        /// are not folders.
        /// </summary>
        private FolderItemViewModel(FileItemDataModel dataModel, FolderItemViewModel parentItem) : base(dataModel, parentItem)
        {
            try
            {
                if (!dataModel.IsFolder)
                {
                    throw new ArgumentException("Invalid object state", "dataModel");
                }

                if (parentItem != null)
                {
                    Level = parentItem.Level + 1;
                    // Assigning through the Owner setter lets a child subscribe to
                    // FindFolderBroadcast only when its parent has no Uri.
                    Owner = parentItem._owner;
                }

                // These handlers keep the child lists, the tree and IsExpandable in step with the
                // data model.
                DataModel.Children.CollectionChanged += DataModel_ChildrenChanged;
                DataModel.PropertyChanged += DataModel_PropertyChanged;

                _children = new ObservableCompositeCollection<FileItemViewModel>(_files, _subfolders);
                // Content starts with this folder itself, which AddContentSorted and
                // CollapseChildren treat as the fixed first part.
                _foldersTree = new ObservableCompositeCollection<FolderItemViewModel>(this);

            }
            catch (Exception e)
            {
                e.Assert();
                throw;
            }
        }

        #endregion

        #region Public API.

        /// <summary>
        /// Same lookup as the overload below, discarding the unmatched remainder.
        /// </summary>
        internal FolderItemViewModel FindFolder(Uri uri)
        {
            string temp;
            return FindFolder(uri, out temp);
        }

        /// <summary>
        /// FolderItemViewModel FindFolder(Uri)
        /// </summary>
        /// <param name="uri"> uri to look for </param>
        /// <param name="unmatchedPart"> uri part which is not found </param>
        /// <returns> Resolved folder or NULL </returns>
        internal FolderItemViewModel FindFolder(Uri uri, out string unmatchedPart)
        {
            // Start from the most possible unmatched part i.e. empty string (nothing left unmatched)
            unmatchedPart = string.Empty;

            // An absolute URI under this folder is made relative to it; any other absolute URI is
            // handed to the owner's lookup.
            if (uri.IsAbsoluteUri)
            {
                if (Uri.IsBaseOf(uri))
                {
                    uri = Uri.MakeRelativeUri(uri);
                }
                else
                {
                    return Owner.FindFolder(uri, out unmatchedPart);
                }
            }

            // The walk starts here, and result ends at the deepest folder whose keys matched.
            FolderItemViewModel result = this;

            // How far did we get while traversing?
            int index = 0;

            string text = uri.ToString();
            if (!string.IsNullOrEmpty(text))
            {
                // Example: "A/B%20C/D" splits into A, B%20C and D, each unescaped before matching;
                // if A and "B C" match but D does not, the walk stops at index 2 and the unmatched
                // part is "D". A trailing '/' yields an empty last segment.
                string[] segments = text.Split(uriSegmentSplitter);
                foreach (var rawSegment in segments.Select(Uri.UnescapeDataString))
                {
                    // '..' climbs to the parent; reaching a folder with no parent or no Uri ends
                    // the search with null.
                    if (rawSegment == "..")
                    {
                        result = result.Parent;
                        if (result == null || result.Uri == null)
                        {
                            // Stop! We are trying to get outside of browser remit i.e. "purr out of purse"...
                            return null;
                        }
                    }
                    else
                    {
                        // The current folder is populated before its subfolder keys are compared,
                        // ignoring case under the current culture; First throws
                        // InvalidOperationException when nothing matches, which ends the walk.
                        try
                        {
                            // Search by key
                            result.DataModel.Populate();
                            result = result.Subfolders.First(item => string.Compare(item.DataModel.Key, rawSegment, true, CultureInfo.CurrentCulture) == 0);
                        }
                        catch (InvalidOperationException)
                        {
                            // Did not get a match...
                            break;
                        }
                    }

                    // Counts each consumed segment, '..' included, so index marks where the
                    // unmatched part begins.
                    ++index;
                }

                // Build "unmatched part"...
                if (index < segments.Count())
                {
                    // Joins the remaining segments as they appeared in the URI, still escaped,
                    // since Skip reads the original array.
                    unmatchedPart = string.Join(Path.AltDirectorySeparatorChar.ToString(), segments.Skip(index).ToArray());
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Called when browser emitted FindFolder event
        /// </summary>
        private void owner_FindFolderBroadcast(object sender, FindFolderEventArgs e)
        {
            // Each subscribed folder tries the broadcast URI, and its result replaces the current
            // one only when it leaves a shorter unmatched part. Example: an answer with "B/C"
            // unmatched is replaced by one with "C"; on equal length the earlier answer stays.
            if (Uri.IsBaseOf(e.Uri))
            {
                Uri relativeUri = Uri.MakeRelativeUri(e.Uri);
                string unmatchedPart;
                FolderItemViewModel folder = FindFolder(relativeUri, out unmatchedPart);
                if (folder != null)
                {
                    if (e.UnmatchedPart == null || e.UnmatchedPart.Length > unmatchedPart.Length)
                    {
                        e.Folder = folder;
                        e.UnmatchedPart = unmatchedPart;
                    }
                }
            }
        }

        /// <summary>
        /// Makes this folder actual on a root level
        /// i.e. makes expander icon on folder nodes if
        /// required
        /// </summary>
        public void ShowInTree()
        {
            // Starts at the parent, so every ancestor is expanded, which also starts each one
            // populating, while this folder's own expansion is left as it is.
            FolderItemViewModel item = Parent;

            while (item != null)
            {
                item.IsExpanded = true;
                item = item.Parent;
            }
        }

        #region Implementation.

        /// <summary>
        /// The base data model seen as a folder model; the cast throws if the base model is of
        /// another type.
        /// </summary>
        public FolderItemDataModel DataModel
        {
            get
            {
                return (FolderItemDataModel)base.DataModel;
            }
        }

        /// <summary>
        /// Applies sorting of new child items depending on the current level of nesting
        /// </summary>
        private SortingMethod ChildrensSorting
        {
            // Children of a level 0 folder keep arrival order, children of a level 1 folder sort
            // by key, and deeper levels sort by display name.
            get
            {
                SortingMethod result = SortingMethod.DisplayNameAlphabetically;

                if (Level == 0)
                {
                    result = SortingMethod.DontSort;
                }
                else if (Level == 1)
                {
                    result = SortingMethod.KeyAlphabetically;
                }

                return result;
            }
        }

        /// <summary>
        /// folder hierarchy
        /// </summary>
        public IList<FileItemViewModel> Children
        {
            get
            {
                return _children;
            }
        }

        public IList<FileItemViewModel> Files
        {
            get
            {
                return _files;
            }
        }

        /// <summary>
        /// FindFolder searches only this list, so a folder the filter rejected cannot be found.
        /// </summary>
        public IList<FolderItemViewModel> Subfolders
        {
            get
            {
                return _subfolders;
            }
        }

        /// <summary>
        /// This is view given to a tree view control displaying the hierarchy
        /// </summary>
        public System.Collections.IList FoldersTree
        {
            // Flattened view of _foldersTree for the tree control.
            get
            {
                return _foldersTree;
            }
        }

        /// <summary>
        /// Creates a normalized string by taking folder's key
        /// and prepending keys of all parent folders to the 
        /// result. The normalized folder representation 
        /// comprises of [FILE SCHEMA][COMPUTER NAME]/[FOLDER PATH].  
        /// </summary>
        /// <example>
        /// //shell   -- desktop (root) folder
        /// //shell/A -- folder A under desktop folder
        /// 
        /// //ftp://192.168.1.2   -- ftp server root
        /// //ftp://192.168.1.2/A -- folder A on FTP server having IP 192.168.1.2
        /// </example>
        private string Key
        {
            // Sort key for the children of a level 1 folder.
            get
            {
                return this.DataModel.Key;
            }
        }

        /// <summary>
        /// Flag indicating if item request is active
        /// Controls (N)FolderBox IsOpen property
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return isOpen;
            }
            set
            {
                // Nothing is raised when the value is unchanged.
                if (isOpen != value)
                {
                    isOpen = value;

                    ReportPropertyChanged("IsOpen");
                    // SmallIconOpen is supposed to be associated with IsOpen property
                    ReportPropertyChanged("SmallIcon");
                }
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                try
                {
                    // Expanding first puts existing subfolders into the tree and then starts
                    // populating; since _isExpanded is already true, Add notifications insert
                    // newly found folders. Collapsing only trims the tree and keeps the child view
                    // models.
                    if (value != _isExpanded)
                    {
                        _isExpanded = value;

                        if (_isExpanded)
                        {
                            ExpandChildren();
                            DataModel.BeginPopulate();
                        }
                        else
                        {
                            CollapseChildren();
                        }

                        ReportPropertyChanged("IsExpanded");
                    }
                }
                catch (Exception e)
                {
                    e.Assert();
                    throw;
                }
            }
        }

        /// <summary>
        /// Indicates if folder has child items and can be expanded;
        /// this is used for folders which are not populated yet,
        /// therefore we have no information about data items that
        /// resides in them
        /// </summary>
        public bool IsExpandable
        {
            get
            {
                // True until the data model reaches Ready; after that, only when at least one
                // subfolder passed the filter. Files alone never make a folder expandable.
                return DataModel.State != FolderItemState.Ready || _subfolders.Count > 0;
            }
        }

        /// <summary>
        /// Mirrors the data model's child collection into view models; only Add, Remove and Reset
        /// change anything.
        /// </summary>
        private void DataModel_ChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        {
                            BrowserViewModel owner = Owner;
                            if (owner == null)
                            {
                                Trace.Fail("BrowserViewModel is not available from the FolderItemViewModel");
                                return;
                            }

                            // Read once per notification; a null filter admits every item.
                            var filter = owner.Filter;

                            foreach (FileItemDataModel dataModel in e.NewItems)
                            {
                                // A rejected item gets no view model, so it is neither shown nor
                                // found by FindFolder.
                                if (filter != null && !filter.Allow(new FileItemNodeInfo(dataModel)))
                                {
                                    continue;
                                }

                                if (dataModel.IsFolder)
                                {
                                    // The private constructor gives the child Level + 1 and this
                                    // folder's owner.
                                    FolderItemViewModel newFolder = new FolderItemViewModel(dataModel, this);
                                    _subfolders.Add(newFolder);

                                    // Only an expanded folder places the new child in the tree;
                                    // otherwise ExpandChildren does so on the next expansion.
                                    if (IsExpanded)
                                    {
                                        AddContentSorted(newFolder);
                                        if (_isAutoExpand)
                                        {
                                            bool select = false;
                                            bool expand = false;

                                            // Decides whether the new folder is, or leads toward,
                                            // the owner's InitialUri.
                                            Uri dataModelUri = dataModel.Uri;
                                            if (dataModelUri == null)
                                            {
                                                // Use this logic only for the root level...
                                                if (Level == 0 && owner != null && owner.InitialUri != null)
                                                {
                                                    // A folder without a Uri under the root is expanded,
                                                    // not selected, whenever an initial URI is set.
                                                    expand = true;
                                                }
                                            }
                                            else
                                            {
                                                Uri initialUri = owner.InitialUri;
                                                if (initialUri != null)
                                                {
                                                    if (dataModelUri == initialUri)
                                                    {
                                                        select = true;
                                                    }
                                                    else
                                                    {
                                                        Uri relativeUri = dataModelUri.MakeRelativeUri(initialUri);
                                                        if (relativeUri != null)
                                                        {
                                                            string relativeString = relativeUri.ToString();
                                                            if (relativeString != null)
                                                            {
                                                                select = !relativeString.StartsWith(".") && relativeString.IndexOf(":") == -1;
                                                                expand = select && relativeString.Length > 0;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            if (select)
                                            {
                                                // Each folder on the path to InitialUri is selected
                                                // as it arrives.
                                                owner.SelectFolder(newFolder);
                                            }

                                            if (expand)
                                            {
                                                // The expanded child populates in turn, and its own
                                                // Add notifications carry the walk one level down;
                                                // this folder then stops auto-expanding.
                                                owner.ExpandFolderAsync(newFolder);
                                                _isAutoExpand = false;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Files keep arrival order in _files and get no tree node.
                                    _files.Add(new FileItemViewModel(dataModel, this));
                                }
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        {
                            // Each removed folder's view model is looked up and detached from the
                            // owner and its data model, so it stops reacting to either.
                            foreach (FileItemDataModel dataModel in e.OldItems)
                            {
                                if (dataModel.IsFolder)
                                {
                                    int i = _subfolders.IndexOf(dataModel);
                                    if (i != -1)
                                    {
                                        FolderItemViewModel removedFolder = _subfolders[i];
                                        _subfolders.RemoveAt(i);
                                        // The removed folder stops answering the owner's lookups and
                                        // following its data model.
                                        _owner.FindFolderBroadcast -= removedFolder.owner_FindFolderBroadcast;
                                        removedFolder.DataModel.Children.CollectionChanged -= removedFolder.DataModel_ChildrenChanged;
                                        removedFolder.DataModel.PropertyChanged -= removedFolder.DataModel_PropertyChanged;

                                        // A collapsed folder holds no child trees in Content, so
                                        // there is nothing to remove there.
                                        if (IsExpanded)
                                        {
                                            //child trees stand in sorted order, not in the order of _subfolders
                                            _foldersTree.Content.Remove(removedFolder._foldersTree);
                                        }
                                    }
                                }
                                else
                                {
                                    int i = _files.IndexOf(dataModel);
                                    if (i != -1)
                                    {
                                        _files.RemoveAt(i);
                                    }
                                }
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        {
                            // Collapsing first trims _foldersTree to the folder itself, so only
                            // the lists and the composite need replacing; the notifications make
                            // bindings pick up the new instances.
                            IsExpanded = false;
                            _subfolders = new ObservableCollection<FolderItemViewModel>();
                            _files = new ObservableCollection<FileItemViewModel>();
                            _children = new ObservableCompositeCollection<FileItemViewModel>(_files, _subfolders);
                            ReportPropertyChanged("Subfolders");
                            ReportPropertyChanged("Files");
                            ReportPropertyChanged("Children");
                        }
                        break;
                    default:
                        {
                            // Move and Replace end up here and change nothing.
                            Trace.Fail("Action is not supported!", "FolderItemViewModel.DataModel_ChildrenChanged");
                        }
                        break;
                }

                // Once the folder is populated, adds and removes can change whether any subfolder
                // remains, which IsExpandable depends on.
                if (DataModel.State == FolderItemState.Ready)
                {
                    ReportPropertyChanged("IsExpandable");
                }
            }
            catch (Exception ex)
            {
                ex.Assert();
                throw;
            }
        }

        private void DataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsExpandable reads State, so any state change may flip it.
            if (e.PropertyName == "State")
            {
                ReportPropertyChanged("IsExpandable");
            }
        }

        private void CollapseChildren()
        {
            try
            {
                // Part 0 is the folder itself and stays; removing at index 1 repeatedly drops each
                // child tree.
                while (_foldersTree.Content.Count > 1)
                {
                    _foldersTree.Content.RemoveAt(1);
                }
            }
            catch (Exception e)
            {
                e.Assert();
                throw;
            }
        }

        private void ExpandChildren()
        {
            try
            {
                // Adds each current subfolder's tree in sorted position; reached only when
                // switching to expanded, after a collapse has left just part 0.
                foreach (FolderItemViewModel folderView in _subfolders)
                {
                    AddContentSorted(folderView);
                }
            }
            catch (Exception e)
            {
                e.Assert();
                throw;
            }
        }

        /// <summary>
        /// Inserts a child tree into Content before the first sibling that sorts after it, or else
        /// appends it.
        /// </summary>
        private void AddContentSorted(FolderItemViewModel folderView)
        {
            //check if we don't need to sort the folders
            if (_foldersTree.Count != _foldersTree.Content.Count)
            {
                // Count is the flattened total; it differs from Content.Count once any child tree
                // contributes more than one item, and then enumeration positions no longer match
                // Content positions, so the tree is appended unsorted.
                _foldersTree.Content.Add(folderView._foldersTree);
                return;
            }

            int itemIndex = 0;

            // Example with display names: Content holds this folder, B and D; adding C skips index
            // 0, passes B at 1 and is inserted at 2 before D, giving this folder, B, C, D. With
            // DontSort neither loop runs and the tree is appended.
            SortingMethod sorting = ChildrensSorting;
            if (sorting == SortingMethod.DisplayNameAlphabetically)
            {
                foreach (FolderItemViewModel childDataView in _foldersTree)
                {
                    //the first (index==0) item represents the folder itself
                    if (itemIndex > 0 && string.Compare(folderView.DisplayName, childDataView.DisplayName, StringComparison.CurrentCultureIgnoreCase) < 0)
                    {
                        _foldersTree.Content.Insert(itemIndex, folderView._foldersTree);
                        // -1 marks that an insert happened, so the append below is skipped.
                        itemIndex = -1;
                        break;
                    }
                    itemIndex++;
                }
            }
            else if (sorting == SortingMethod.KeyAlphabetically)
            {
                foreach (FolderItemViewModel childDataView in _foldersTree)
                {
                    //the first (index==0) item represents the folder itself
                    if (itemIndex > 0 && string.Compare(folderView.Key, childDataView.Key, StringComparison.CurrentCultureIgnoreCase) < 0)
                    {
                        _foldersTree.Content.Insert(itemIndex, folderView._foldersTree);
                        itemIndex = -1;
                        break;
                    }
                    itemIndex++;
                }
            }

            if (itemIndex != -1)
            {
                //item is either less than childView or reached the end
                _foldersTree.Content.Add(folderView._foldersTree);
            }
        }

        /// <summary>
        /// How far are we from the root i.e. desktop node
        /// </summary>
        public int Level { get; private set; }

        /// <summary>
        /// It is necessary to subscribe and unsubscribe to owner's event
        /// This property helps to keep it consistent
        /// </summary>
        public BrowserViewModel Owner
        {
            get
            {
                return _owner;
            }
            private set
            {
                // Unsubscribe an event...
                if (_owner != null)
                {
                    // Detaching from the previous owner first keeps a folder subscribed to at most
                    // one owner.
                    _owner.FindFolderBroadcast -= owner_FindFolderBroadcast;
                }

                // Handover a reference...
                _owner = value;

                // Subscribe to an event
                if (_owner != null && Uri != null)
                {
                    // Only folders with a Uri whose parent is missing or has no Uri answer the
                    // broadcast; deeper folders are reached from these through FindFolder.
                    if (Parent == null || Parent.Uri == null)
                    {
                        _owner.FindFolderBroadcast += owner_FindFolderBroadcast;
                    }
                }
            }
        }

        /// <summary>
        /// This flag is used to distinguish special folders, which are displayed always
        /// and folders which store no elements and are not needed to display
        /// </summary>
        public bool IsPartOfPath
        {
            get
            {
                // Decided by the owner, so Owner must be set before this is read.
                return Owner.IsPartOfPath(this);
            }
        }

        /// <summary>
        /// ChildrensSorting chooses one of these by the parent's level.
        /// </summary>
        enum SortingMethod
        {
            DisplayNameAlphabetically,
            DontSort,
            KeyAlphabetically
        }

        /// <summary>
        /// Set once, by the static constructor.
        /// </summary>
        private static char[] uriSegmentSplitter;

        #endregion
    }
}
