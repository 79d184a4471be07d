using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Threading;

namespace Ellemex.Framework.Picker.DataModel
{
    /// <summary>
    /// Base for models that raise change notifications and keep the dispatcher of the thread that
    /// created them.
    /// </summary>
    public class DataModelBase : INotifyPropertyChanged
    {
        private readonly Dispatcher dispatcher;

        public event PropertyChangedEventHandler PropertyChanged;
        protected DataModelBase()
        {
            // Captures the constructing thread's dispatcher, so models must be created on the UI
            // thread for Dispatcher to reach it.
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        public Dispatcher Dispatcher
        {
            get { return dispatcher; }
        }

        protected void DoRaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Verifies that the current thread owns the object's Dispatcher, and if not it 
        /// throws an exception. A method can call this method to ensure that the calling 
        /// thread is allowed to access the object.
        /// </summary>
        /// <exception cref="InvalidOperationException"> if thread does not have the Dispatcher</exception>
        [Conditional("DEBUG")]
        protected void VerifyCalledOnUIThread()
        {
            // Conditional on DEBUG: release builds drop every call to this check.
            if (Dispatcher.CurrentDispatcher != dispatcher)
            {
                throw new InvalidOperationException("Call must be made on UI thread.");
            }
        }
    }
}
