/*
 * Base class for INotifyPropertyChanged: subclasses call ReportPropertyChanged with a name or with
 * prepared arguments, and PropertyChanged is raised only when a handler is attached.
 */
using System.ComponentModel;

namespace Ellemex.Framework.Picker.ViewModels
{
    public class NotifyPropertyChangedImpl : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void ReportPropertyChanged(string propertyName)
        {
            ReportPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void ReportPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
    }
}
