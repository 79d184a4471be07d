namespace Ellemex.Framework.Picker.DataModel
{
    using System;

    /// <summary>
    /// data for FileDataChanged event
    /// </summary>
    public class FileDataChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Key names the affected child; NewObject is the replacement on Renamed and the new item
        /// on Added, and may be null on Deleted.
        /// </summary>
        public FileDataChangedEventArgs(FileDataChangedReason reason, string key, IFile newObject)
        {
            Reason = reason;
            Key = key;
            NewObject = newObject;
        }

        /// <summary>
        /// Gets a value that indicates change reason.
        /// </summary>
        public FileDataChangedReason Reason { get; private set; }

        /// <summary>
        /// Gets a value of the key of the data model thay can display.
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// Gets the value of the new object that is being instantiated.
        /// </summary>
        public IFile NewObject { get; private set; }
    }
}
