/*
 * A checkable, selectable list item with an id, title and day of week that raises ItemChecked when
 * it becomes checked.
 */
using Newtonsoft.Json.Schema;
using System;

namespace ZaltaZo
{
    public class ItemSelected :ObservableObject, ISelected
    {

        #region Properties
        public string Id { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty; 

        public DayOfWeek DayOfWeekParam { get; set; }

        private bool _isChecked;
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // Only a change notifies. ItemChecked fires only on the change to true, with Id as
                // sender and null event arguments, and unchecking raises nothing.
                if (_isChecked != value)
                {
                    SetPropertyInterface(ref _isChecked, value);
                    if(_isChecked)
                    {
                        ItemChecked?.Invoke(Id, null);
                    }
                }
            }
        }
        #endregion

        #region ISelected
        private string _isSelected = "1";
        public string IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetPropertyInterface(ref _isSelected, value);
            }
        }

        private string _isSelectedItem = "1";
        public string IsSelectedItem
        {
            get
            {
                return _isSelectedItem;
            }
            set
            {
                SetPropertyInterface(ref _isSelectedItem, value);
            }

        }
        #endregion

        #region selec for chat select
        /// <summary>
        /// Handlers receive the item's Id string as sender, not the item itself.
        /// </summary>
        public event EventHandler ItemChecked;
        #endregion
    }
}
