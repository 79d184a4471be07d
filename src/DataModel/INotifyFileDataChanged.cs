/*
 * Contract for objects that raise DataChanged with file change details.
 */
using System;

namespace Ellemex.Framework.Picker.DataModel
{
    public interface INotifyFileDataChanged
    {
        event EventHandler<FileDataChangedEventArgs> DataChanged;
    }
}
