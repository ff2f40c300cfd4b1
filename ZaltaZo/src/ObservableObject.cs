/*
 * Serves as the base class for bindable models, with four setters that skip equal values and
 * return whether the field changed. SetProperty sets ThereWereChanges and notifies, and SetChange
 * only sets ThereWereChanges. SetChangeLocal only sets ThereWereChangesLocal, and
 * SetPropertyInterface only notifies. Neither flag is cleared here; callers reset them through the
 * public setters.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using SQLite;

namespace ZaltaZo
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Excluded from both JSON and the SQLite table, so the change flags are never serialized
        /// or stored as columns.
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        [Ignore]
        public bool ThereWereChanges { get; set; }

        [Newtonsoft.Json.JsonIgnoreAttribute]
        [Ignore]
        public bool ThereWereChangesLocal { get; set; }

        protected void NotifyAllPropertiesChanged()
        {
            // A null property name tells INotifyPropertyChanged listeners that every property
            // changed.
            NotifyPropertyChanged(null);
        }

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "")
        {
            // Uses EqualityComparer<T>.Default, so reference types compare through their Equals,
            // and two nulls count as equal.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }

            ThereWereChanges = true;

            backingStore = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        protected bool SetChange<T>(ref T backingStore, T value)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }

            ThereWereChanges = true;

            backingStore = value;
            return true;
        }

        protected bool SetChangeLocal<T>(ref T backingStore, T value)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }

            ThereWereChangesLocal = true;

            backingStore = value;
            return true;
        }

        protected bool SetPropertyInterface<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }

            backingStore = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        protected void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
