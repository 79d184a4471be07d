/*
 * Wraps an IFile as a read-only item for the UI, passing each property straight through to the
 * wrapped data. The Create factory returns a FolderItemDataModel for folder data and this class
 * otherwise, so callers get the right subtype from one call.
 */
using System;
using System.Windows.Media;
using System.Windows.Shell;

namespace Ellemex.Framework.Picker.DataModel
{
    /// <summary>
    /// Represents file information in UI
    /// </summary>
    public class FileItemDataModel : DataModelBase
    {
        private readonly IFile fileData;

        protected FileItemDataModel(IFile fileData)
        {
            if (fileData == null)
            {
                throw new ArgumentNullException("fileData");
            }
            this.fileData = fileData;
        }

        /// <summary>
        /// Used when building child collections; FolderItemDataModel checks IsFolder again in its
        /// own constructor.
        /// </summary>
        protected static FileItemDataModel Create(IFile fileData)
        {
            if (fileData == null)
            {
                throw new ArgumentNullException("fileData");
            }
            if (fileData.IsFolder)
            {
                return new FolderItemDataModel(fileData);
            }

			return new FileItemDataModel(fileData);
        }

        /// <summary>
        /// For example, a folder named Docs gives "Docs &lt;FolderItemDataModel&gt;".
        /// </summary>
        public override string ToString()
        {
            return DisplayName + " <" + GetType().Name + ">";
        }

        public string Key
        {
            get { return fileData.Key; }
        }

        public string DisplayName
        {
            get { return fileData.DisplayName; }
        }

        public Uri Uri
        {
            get { return fileData.Uri; }
        }

        public bool IsFolder
        {
            get { return fileData.IsFolder; }
        }



        public ImageSource SmallIcon
        {
            get { return fileData.SmallIcon; }
        }

        public ImageSource SmallIconOpen
        {
            get { return fileData.SmallIconOpen; }
        }

        public IFile Data
        {
            get { return fileData; }
        }
    }
}
