/*
 * Describes one file-system entry as an IFile: a display name, an optional URI and icons, and a
 * key that falls back to the display name. It reports itself as not a folder and has no children
 * to populate. Derived types can override IsFolder, Populate and Dispose(bool).
 */
using System;
using System.Threading;
using System.Windows.Media;
using System.Windows.Shell;

namespace Ellemex.Framework.Picker.DataModel
{
    public class FileSystemFileData : IFile, IDisposable
    {
        #region Fields (2) 

        private String displayName;
        private String key;

        #endregion Fields 

        #region Constructors (2) 

        /// <summary>
        /// Gives a plain file its URI; the name-only constructor leaves Uri null until a derived
        /// type sets it.
        /// </summary>
        internal FileSystemFileData(String displayName, Uri uri)
            : this(displayName)
        {
            Uri = uri;
        }

        protected FileSystemFileData(String displayName)
        {
            this.displayName = displayName;
        }

        #endregion Constructors 

        #region Methods (1) 

        /// <summary>
        /// Empty hook for derived types; it is called with true from Dispose and with false from
        /// the finalizer.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~FileSystemFileData()
        {
            Dispose(false);
        }

        #endregion Methods 

        #region Properties (9) 

        public String DisplayName
        {
            get { return displayName; }
        }

        public Uri Uri
        {
            get;
            protected set;
        }

        public virtual Boolean IsFolder
        {
            get { return false; }
        }

        public String Key
        {
            // When no key has been set, the display name serves as the key.
            get { return key ?? displayName; }
            protected set { key = value; }
        }


        public ImageSource SmallIcon
        {
            get;
            set;
        }

        public ImageSource SmallIconOpen
        {
            get;
            set;
        }

        /// <summary>
        /// Populating threads started for this data run in a single-threaded apartment.
        /// </summary>
        public ApartmentState WorkApartmentState
        {
            get
            {
                return ApartmentState.STA;
            }
        }

        #endregion Properties 

        #region Methods (1) 

        /// <summary>
        /// Files have no children, so a populate request only raises a trace failure.
        /// </summary>
        public virtual void Populate(PopulateCallback callback)
        {
            System.Diagnostics.Trace.Fail("Trying to populate a file!");
        }

        #endregion Methods 
    }

}
