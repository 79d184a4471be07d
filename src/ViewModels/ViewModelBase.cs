/*
 * A DependencyObject base that also implements INotifyPropertyChanged; subclasses raise
 * PropertyChanged through DoRaisePropertyChanged, by name or with prepared arguments, and nothing
 * is raised without a handler.
 */
using System.ComponentModel;
using System.Windows;

namespace Ellemex.Framework.Picker.ViewModels
{
    public class ViewModelBase : DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void DoRaisePropertyChanged(string propertyName)
        {
            DoRaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void DoRaisePropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
    }
}
