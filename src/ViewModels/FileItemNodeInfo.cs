/*
 * Builds the node description that the tree toolkit reads for one file or folder: its name, Uri, a
 * set of attribute flags and, for folders, which special shell place it is. A static map from the
 * item identifiers of well-known shell folders to SpecialPlace values is built once, and the
 * SpecialPlace property matches a folder's identifier against it on every read. Attribute flags
 * come from the file system attributes of the item's local path, and a path that is a drive root
 * gets further flags from the drive's type.
 */
namespace Ellemex.Framework.Picker.ViewModels
{
  // These are to interface with the TreeProvider project:
  using System;
  using System.Drawing;
  using System.IO;
  using System.Diagnostics;
  using System.Collections.Generic;
  using Ellemex.Framework.Picker.DataModel;
  using Ellemex.Framework.Toolkit.TreeProvider;

  internal class FileItemNodeInfo : INodeInfo
  {
    /// <summary>
    /// Filled only by the static constructor; a place the shell cannot resolve has no entry.
    /// </summary>
    private static Dictionary<ItemIdentifierCollection, SpecialPlace> _SpecialPlaces; // 'Record locator' map to SpecialPlace enum
   
    private ItemIdentifierCollection _pidl; // Item Identifier

    private string _name;
    private Uri _uri;

    private NodeAttributes _attrib; // attributes of the tree node

/// <summary>
/// Wraps the identifier that the shell hands back for one special folder.
/// </summary>
static ItemIdentifierCollection PIDLFromCSIDL(NativeMethods.CSIDL csidl)
    {
      IntPtr pidl = IntPtr.Zero;
      // Null when the requested folder can't be resolved on this machine.
      if (NativeMethods.SHGetSpecialFolderLocation(IntPtr.Zero, csidl, out pidl) != 0)
				return null;
      return new ItemIdentifierCollection(pidl);
    }

    static FileItemNodeInfo()
    {
      _SpecialPlaces = new Dictionary<ItemIdentifierCollection, SpecialPlace>();

			var knownPlacesCSIDL = new Dictionary<NativeMethods.CSIDL, SpecialPlace>
				() {
				{NativeMethods.CSIDL.APPDATA, SpecialPlace.ApplicationData},
				{NativeMethods.CSIDL.DESKTOP, SpecialPlace.DeskTop},
				{NativeMethods.CSIDL.DRIVES, SpecialPlace.MyComputer},
				{NativeMethods.CSIDL.PERSONAL, SpecialPlace.MyDocuments},
				{NativeMethods.CSIDL.MYMUSIC, SpecialPlace.MyMusic},
				{NativeMethods.CSIDL.MYPICTURES, SpecialPlace.MyPictures},
				{NativeMethods.CSIDL.MYVIDEO, SpecialPlace.MyVideos},
				{NativeMethods.CSIDL.NETHOOD, SpecialPlace.NetHood},
				{NativeMethods.CSIDL.NETWORK, SpecialPlace.NetworkNeighborhood}
                };

      // Each well-known place is looked up once; one whose identifier comes back null is left out
      // of the map, so it later reads as UnknonwnPlace.
      foreach (KeyValuePair<NativeMethods.CSIDL, SpecialPlace> locator in knownPlacesCSIDL)
      {
        ItemIdentifierCollection pidl = PIDLFromCSIDL(locator.Key);
        if (pidl != null)
							_SpecialPlaces.Add(pidl, locator.Value);
      }
    }

    public FileItemNodeInfo(FileItemDataModel item)
    {
      // A null item leaves every field at its default: null name, Uri and identifier, and no
      // attribute flags.
      if (item == null)
      {
        Trace.TraceWarning("FileItemNodeInfo: invalid FileItemDataModel is passed");
        return;
      }

      this._name = item.DisplayName;
      this._uri  = item.Uri;
      this._attrib = 0;
			// Only folders get an identifier, so a plain file never matches a special place.
			var folder = item as FolderItemDataModel;
			if (null != folder)
      {
        this._pidl = folder.PIDL;
      }

      // Additional info:
      if (this._uri == null)
        return;//no virtual stuff

      string path = this._uri.LocalPath;

      if (path == null)
				return;
			// The drive-root tests below lower-case the root's full name too, so the comparison
			// ignores case.
			path = path.ToLower();

      try
      {
        FileAttributes fileAttrib = File.GetAttributes(path);

        if ((fileAttrib & FileAttributes.Archive) != 0) _attrib |= NodeAttributes.HasArchiveBit;
        if ((fileAttrib & FileAttributes.Compressed) != 0) _attrib |= NodeAttributes.HasCompressedBit;
        if ((fileAttrib & FileAttributes.Encrypted) != 0) _attrib |= NodeAttributes.HasEncryptedBit;
        if ((fileAttrib & FileAttributes.Hidden) != 0) _attrib |= NodeAttributes.IsHidden;
        if ((fileAttrib & FileAttributes.ReadOnly) != 0) _attrib |= NodeAttributes.IsReadonly;
        if ((fileAttrib & FileAttributes.System) != 0) _attrib |= NodeAttributes.IsSystem;
        if ((fileAttrib & FileAttributes.Directory) != 0) _attrib |= NodeAttributes.IsDir;

        // A path equal to its drive's root counts as a drive: for example, "C:\" lower-cased to
        // "c:\" matches a root named "C:\" and gets the drive flags.
        var driveInfo = new DriveInfo(path);
        DirectoryInfo rootDirectory = driveInfo.RootDirectory; // this is the way it was used before. DriveInfo vs DirectoryInfo RootDirectory.

        if (rootDirectory != null)
        {
          if (rootDirectory.FullName.ToLower() == path)
            GrabDriveInfoAttribs(driveInfo);
        }
      }
      catch (ArgumentException ex)
      {
        Trace.TraceWarning(ex.ToString());
      }
      catch (PathTooLongException ex)
      {
        Trace.TraceWarning(ex.ToString());
      }
      catch (NotSupportedException ex)
      {
        Trace.TraceWarning(ex.ToString());
      }
      catch (FileNotFoundException ex)
      {
        Trace.TraceWarning(ex.ToString());
      }
      catch (DirectoryNotFoundException ex)
      {
        Trace.TraceWarning(ex.ToString());
      }
      catch (UnauthorizedAccessException ex)
      {
        Trace.TraceWarning(ex.ToString());
      }
      catch (IOException)
      {
        //Must be a mounted/smart/network drive
        var drives = DriveInfo.GetDrives();
        // FileNotFoundException, DirectoryNotFoundException and PathTooLongException derive from
        // IOException and are caught above, so only other I/O failures reach this scan, which
        // looks for a drive whose root matches the path and stops at the first match.
        foreach (DriveInfo drive in drives)
        {
          var rootDirectory = drive.RootDirectory; // this is the way it was used before. DriveInfo vs DirectoryInfo RootDirectory.

          if (rootDirectory != null)
          {
            if (rootDirectory.FullName.ToLower() == path)
            {
              GrabDriveInfoAttribs(drive);
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// XOR on a bit already known to be set removes it, so the hidden and system flags end up
    /// cleared; the node is then marked as a root folder, with an extra flag for network or CD
    /// drives.
    /// </summary>
    private void GrabDriveInfoAttribs(DriveInfo drive)
    {
      // The folder might be a drive root (not system)
      if ((this._attrib & NodeAttributes.IsHidden) != 0)
        this._attrib ^= NodeAttributes.IsHidden;
      if ((this._attrib & NodeAttributes.IsSystem) != 0)
        this._attrib ^= NodeAttributes.IsSystem;

      this._attrib |= NodeAttributes.IsRootFolder;

      if (drive.DriveType == DriveType.Network)
        this._attrib |= NodeAttributes.IsShareFolder;

      if (drive.DriveType == DriveType.CDRom)
        this._attrib |= NodeAttributes.RM_5_25;// CDRom
    }

    public string Name { get { return this._name; } }
    public Uri Uri { get { return this._uri; } }

    /// <summary>
    /// Worked out on each read by scanning the map, not stored.
    /// </summary>
    public SpecialPlace SpecialPlace { get { return FileItemNodeInfo.SpecialPlaceByPIDL(this._pidl); } }
    public NodeAttributes Attrib { get { return this._attrib; } }
		/// <summary>
		/// No icon is supplied; the property always returns null.
		/// </summary>
		public Icon Icon { get { return null; } }

private static SpecialPlace SpecialPlaceByPIDL(ItemIdentifierCollection pidl)
		{
			if (pidl == null)
				return SpecialPlace.UnknonwnPlace;
		try
			{
				// Keys are compared with Equals one by one rather than by hash lookup; when none
				// matches, the thrown KeyNotFoundException is turned into UnknonwnPlace, the same
				// result as a null identifier.
				foreach (var key in _SpecialPlaces.Keys)
				{
					if (key != null && key.Equals(pidl)) 
						return _SpecialPlaces[key];
				}
				throw new KeyNotFoundException();
			}
			catch(KeyNotFoundException)
			{
				return SpecialPlace.UnknonwnPlace;
			}
		}
  }
}
