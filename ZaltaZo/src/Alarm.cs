/*
 * Holds one alarm entry for display, raising change notifications to bindings and raising
 * AlarmChecked when it becomes checked. Its setters use SetPropertyInterface, so they notify
 * bindings but never set the base ThereWereChanges flag.
 */
using System;
using Newtonsoft.Json;
using ZaltaZo.Resx;

namespace ZaltaZo
{
    public class Alarm : ObservableObject, ISelected
    {
        /// <summary>
        /// Raised only when IsChecked changes from false to true; the sender is the alarm's Id
        /// string, not the Alarm itself, and the event args are null.
        /// </summary>
        public event EventHandler AlarmChecked;

        string _isSelected = "1";

        string _isSelectedItem = "1";

        bool _isChecked;

        public int Count { get; set; }

        public AlarmEnum AlarmTypeCount { get; set; }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }

            set
            {
                if (_isChecked != value)
                {
                    SetPropertyInterface(ref _isChecked, value);
                    if (_isChecked)
                    {
                        this.AlarmChecked?.Invoke(this.Id, null);
                    }
                }
            }
        }

        public string Id { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;

        public string IsSelected
        {
            get => _isSelected;
            set => SetPropertyInterface(ref _isSelected, value);
        }

        public string IsSelectedItem
        {
            get => _isSelectedItem;
            set => SetPropertyInterface(ref _isSelectedItem, value);
        }
    }
}
