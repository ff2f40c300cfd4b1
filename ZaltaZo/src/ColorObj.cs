/*
 * Holds the state of one bindable colour choice: a colour-topic number, a checked flag and two
 * string selection markers. Unlike Alarm, setting IsChecked raises no event of its own, so
 * anything reacting to a colour being picked has to listen for property changes.
 */
using Color = Xamarin.Forms.Color;

namespace ZaltaZo
{
    /// <summary>
    /// Selectable colour choice. All setters use SetPropertyInterface, so changes update the UI
    /// without setting the dirty flags.
    /// </summary>
    public class ColorObj : ObservableObject, ISelected
    {
        /// <summary>
        /// Both markers are strings, not bools, as in Alarm, and both start as "1".
        /// </summary>
        string _isSelected = "1";

        string _isSelectedItem = "1";

        bool _isChecked;

        /// <summary>
        /// Starts at 1, so a new instance already has a topic, and the setter does not check the
        /// range.
        /// </summary>
        int _colorTopic = 1;

        public int ColorTopic
        {
            get
            {
                return _colorTopic;
            }

            set
            {
                SetPropertyInterface(ref _colorTopic, value);
            }
        }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }

            set
            {
                SetPropertyInterface(ref _isChecked, value);
            }
        }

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
