/*
 * A tree node that is itself the observable collection of its child nodes and carries one Value of
 * type T.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Selnevel.CameraMgrProc.CameraConfiguration.Tools
{
    public class TreeViewItemNode<T> : ObservableCollection<TreeViewItemNode<T>>
    {
        T _value;
        public T Value
        {
            get
            {
                return this._value;
            }
            set
            {
                // PropertyChanged for Value fires only when object.Equals finds the new value
                // different. The constructor that takes a value sets the field without any
                // notification.
                if (!object.Equals(this._value, value))
                {
                    this._value = value;
                    this.OnPropertyChanged("Value");
                }
            }
        }

        public TreeViewItemNode() {; }
        public TreeViewItemNode(T value)
        {
            this._value = value;
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
