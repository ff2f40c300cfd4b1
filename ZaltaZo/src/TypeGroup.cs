/*
 * Describes a kind of group for display: ids, icon, texts, colour and font settings, plus two
 * string selection flags that go through SetPropertyInterface. Unlike the neighbouring entities,
 * it has no SQLite Table or PrimaryKey attributes and no JsonIgnore on any member.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using SQLite;
using Newtonsoft.Json;
using System.Drawing;

namespace ZaltaZo
{
    public class TypeGroup : ObservableObject, ISelected
    {
        public string Id {get; set; }
        public string SubId { get; set; }

        public string Icon { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Written with its full name because both Xamarin.Forms and System.Drawing are imported
        /// and both define Color, so the bare name would be ambiguous.
        /// </summary>
        public System.Drawing.Color ColorType { get; set; }
        public string FontFamilyGroup { get; set; }
        public double FontSizeGroup { get; set; }


        /// <summary>
        /// Both flags default to "1", the same initial value as TopicObj's selection flags.
        /// </summary>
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



    }
}
