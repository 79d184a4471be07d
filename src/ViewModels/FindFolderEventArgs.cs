/*
 * Carries a Uri to folder-search handlers, which set the matching folder and any unmatched rest.
 */
namespace Ellemex.Framework.Picker.ViewModels
{
  using System;

  class FindFolderEventArgs : EventArgs
  {
    public Uri Uri { get; private set; }
    public string UnmatchedPart { get; set; }
    public FolderItemViewModel Folder { get; set; }
    public FindFolderEventArgs(Uri uri)
    {
      Uri = uri;
    }
  }
}
