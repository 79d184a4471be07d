using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Ellemex.Framework.Picker.DataLibrary
{
    /// <summary>
    /// Read-only flat list of its Content: each entry of type T is listed as itself, each other
    /// entry is a collection whose items are listed in its place. Any change of Content or of an
    /// observable collection in it rebuilds the list and raises a Reset.
    /// </summary>
    public class ObservableCompositeCollection<T> : ReadOnlyCollection<T>, INotifyCollectionChanged
    {
        private readonly ObservableCollection<object> content = new ObservableCollection<object>();
        private readonly List<INotifyCollectionChanged> listened = new List<INotifyCollectionChanged>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public ObservableCompositeCollection(params object[] content)
            : base(new List<T>())
        {
            foreach (object entry in content)
            {
                this.content.Add(entry);
            }
            this.content.CollectionChanged += Changed;
            Rebuild();
        }

        public ObservableCollection<object> Content
        {
            get { return content; }
        }

        private void Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        /// <summary>
        /// Listens to the observable collections that Content holds now, and to no others.
        /// </summary>
        private void Rebuild()
        {
            foreach (INotifyCollectionChanged nested in listened)
            {
                nested.CollectionChanged -= Changed;
            }
            listened.Clear();
            Items.Clear();

            foreach (object entry in content)
            {
                if (entry is T)
                {
                    Items.Add((T)entry);
                    continue;
                }
                foreach (object item in (IEnumerable)entry)
                {
                    Items.Add((T)item);
                }
                INotifyCollectionChanged nested = entry as INotifyCollectionChanged;
                if (nested != null)
                {
                    nested.CollectionChanged += Changed;
                    listened.Add(nested);
                }
            }

            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
