/*
 * A saved place stored in the LocationPlace table with its name and address, plus an in-memory
 * LocationPelican and selection flags for lists.
 */
using SQLite;
using Newtonsoft.Json;

namespace ZaltaZo
{
    [Table("LocationPlace")]
    public class LocationPlace : ObservableObject, ISelected
    {
        #region Keys
        
        [JsonIgnore]
        public const string NameTable = "LocationPlace";
        
        [PrimaryKey]
        public string Key { get; set; }

        /// <summary>
        /// Takes the next id from DataServiceSync.GetNextId, passing the table name as both
        /// arguments, and stores it as a decimal string, so 42 becomes "42".
        /// </summary>
        public void SetKey(IDataService db)
        {
            long id = db.DataServiceSync.GetNextId(NameTable, NameTable);
            Key = id.ToString();
        }
        #endregion

        #region Properties

        private string _place = string.Empty;
        public string Place
        {
            get
            {
                return _place;
            }
            set
            {
                SetProperty(ref _place, value);
            }
        }
        
        public string Address { get; set; }

        private LocationPelican _data;
        /// <summary>
        /// Not a column: Data is attached in memory, while Key, Place and Address are stored.
        /// </summary>
        [Ignore]
        public LocationPelican Data
        {
            get
            {
                return _data;
            }
            set
            {
                SetProperty(ref _data, value);
            }
        }

        #endregion
        #region ISelected
        private string _isSelected = "1";
        [Ignore]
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
        [Ignore]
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
    }
}
