using System;
using System.Threading;
using System.Windows.Media;

namespace Ellemex.Framework.Picker.DataModel
{
    /// <summary>
    ///  Populate necessary info for FileView
    /// </summary>
    /// <param name="newFiles"> DataSource of FileView </param>
    public delegate void PopulateCallback(System.Collections.Generic.IEnumerable<IFile> newFiles);

    /// <summary>
    /// Contract for an item shown in the picker. Populate hands new child items to the callback,
    /// and WorkApartmentState gives the apartment state that work on the item uses.
    /// </summary>
    public interface IFile
    {
        string DisplayName { get; }

        bool IsFolder { get; }

        string Key { get; }

        Uri Uri { get; }

        ImageSource SmallIcon { get; }

        ImageSource SmallIconOpen { get; }

        ApartmentState WorkApartmentState { get; }

        void Populate(PopulateCallback callback);
    }
}
