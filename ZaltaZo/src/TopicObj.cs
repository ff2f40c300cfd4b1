/*
 * A topic stored in the SQLite table TopicObjs and bindable through ObservableObject. For system
 * topics the Name getter treats the stored text as a number and translates it with GetTopicName
 * for the current culture. User topics return the stored text as is. SetKey takes the primary key
 * from the data service's id sequence. ContainsTopic tests membership in a comma-separated key
 * list. The display-only members are ignored by both SQLite and JSON, so each load starts them at
 * their initial values.
 */
using Newtonsoft.Json;
using ZaltaZo.Common;
using ZaltaZo.Resx;
using SQLite;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ZaltaZo
{
    [Table("TopicObjs")]
    public class TopicObj : ObservableObject, ISelected
    {
        [JsonIgnore]
        public const string NameTable = "TopicObjs";
        [PrimaryKey]
        public string Key { get; set; }
        private string _name = string.Empty;

        public string Name
        {
            get
            {

                // Example: with _name "3" and culture "fr", Convert.ToInt16 gives 3 and the result
                // is "Vacances". Non-numeric text such as "abc" or a value beyond the Int16 range
                // throws, so the raw text is returned instead. A null _name converts to 0, which
                // maps to "*".
                string nameR;
                if (IsSystem)
                {
                    try
                    {
                        nameR = GetTopicName(Convert.ToInt16(_name), AppResources.CultureTxt);
                    }
                    catch (Exception)
                    {
                        nameR = _name;
                    }
                }
                else
                {
                    return _name;

                }
                return nameR;
            }
            set 
            {
                // The setter stores the value exactly as given, and translation happens only when
                // the value is read.
                SetProperty(ref _name, value);
            }
        }

        /// <summary>
        /// Neither persisted nor serialized, so it stays null after loading until something fills
        /// it.
        /// </summary>
        private List<IGroup> _elements;
        [Ignore]
        [JsonIgnore]
        public List<IGroup> Elements
        {
            get { return _elements; }
            set { _elements = value; }
        }
        /// <summary>
        /// Decides whether Name is read raw or translated through GetTopicName.
        /// </summary>
        public bool IsSystem { get; set; }

        /// <summary>
        /// Defaults to colour index 1 when no value is set.
        /// </summary>
        private int _colorTopic = 1;
        public int ColorTopic
        {
            get
            {
                return _colorTopic;
            }

            set
            {
                SetProperty(ref _colorTopic, value);
            }
        }

        /// <summary>
        /// The table name is passed as both arguments to GetNextId. The returned long becomes the
        /// string primary key, for example 42 becomes "42".
        /// </summary>
        public void SetKey(IDataService db)
        {
            long nextId = db.DataServiceSync.GetNextId(NameTable, NameTable);
            Key = nextId.ToString();
        }
        #region Attributes Object to Display
        private int _countMessagesNew;
        [Ignore]
        [JsonIgnore]
        public int CountMessagesNew
        {
            get
            {
                return _countMessagesNew;
            }
            set
            {
                SetPropertyInterface(ref _countMessagesNew, value);
            }
        }

        /// <summary>
        /// Both selection flags are strings that default to "1". Because they are ignored by SQLite
        /// and JSON, every loaded topic starts with "1".
        /// </summary>
        private string _isSelected = "1";
        [Ignore]
        [JsonIgnore]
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
        [JsonIgnore]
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

        private bool _isChecked;
        [Ignore]
        [JsonIgnore]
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
        #endregion

        /// <summary>
        /// Matching is exact and case-sensitive, with no trimming. "2" is found in "1,2,3", but not
        /// in "1, 2", because that list splits into "1" and " 2". A null or empty list returns
        /// false.
        /// </summary>
        public static bool ContainsTopic(string keyTopic, string idList)
        {
            if (String.IsNullOrEmpty(idList)) { return false; }
            string[] aIdLists= idList.Split(',');
            foreach (string keySearch in aIdLists)
            {
                if (keySearch == keyTopic) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Only the name and colour are copied. Name is read through topicNew's getter, so for a
        /// system topic the translated text is copied rather than the stored number.
        /// </summary>
        public void CopyData(TopicObj topicNew)
        {
            Name = topicNew.Name;
            ColorTopic = topicNew.ColorTopic;
        }

        /// <summary>
        /// Maps ids 1 to 18 to a topic name. Only the exact codes "es" and "fr" select Spanish or
        /// French. Any other culture text, including null, "en" or "es-ES", falls to English. Any
        /// other number returns "*". Example: GetTopicName(7, "es") returns "Mecánico auto".
        /// </summary>
        public static string GetTopicName(int num, string cultureTxt)
        {
            switch (num)
            {
                case 1:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Familia";
                        case "fr":
                            return "Famille";
                        default:
                            return "Family";
                    }
                case 2:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Trabajo";
                        case "fr":
                            return "Travail";
                        default:
                            return "Work";
                    }
                case 3:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Vacaciones";
                        case "fr":
                            return "Vacances";
                        default:
                            return "Holiday";
                    }
                case 4:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Salud";
                        case "fr":
                            return "Santé";
                        default:
                            return "Health";
                    }
                case 5:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Deporte";
                        case "fr":
                            return "Sport";
                        default:
                            return "Sport";
                    }
                case 6:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Dentista";
                        case "fr":
                            return "Dentiste";
                        default:
                            return "Dentist";
                    }
                case 7:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Mecánico auto";
                        case "fr":
                            return "Mécanicien";
                        default:
                            return "Car mechanic";
                    }
                case 8:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Escuela";
                        case "fr":
                            return "École";
                        default:
                            return "School";
                    }
                case 9:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Médico";
                        case "fr":
                            return "Médecin";
                        default:
                            return "Doctor";
                    }
                case 10:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Estudio";
                        case "fr":
                            return "Étude";
                        default:
                            return "Study";
                    }
                case 11:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Cultura";
                        case "fr":
                            return "Culture";
                        default:
                            return "Culture";
                    }
                case 12:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Finanzas";
                        case "fr":
                            return "Finances";
                        default:
                            return "Finance";
                    }
                case 13:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Amigos";
                        case "fr":
                            return "Amis";
                        default:
                            return "Friends";
                    }
                case 14:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Parientes";
                        case "fr":
                            return "Parents";
                        default:
                            return "Relatives";
                    }
                case 15:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Asociaciones";
                        case "fr":
                            return "Associations";
                        default:
                            return "Associations";
                    }
                case 16:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Vivienda";
                        case "fr":
                            return "Logement";
                        default:
                            return "Housing";
                    }
                case 17:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Abuelos";
                        case "fr":
                            return "Grands-parents";
                        default:
                            return "Grandparents";
                    }
                case 18:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Niños";
                        case "fr":
                            return "Enfants";
                        default:
                            return "Children";
                    }
                default:
                    return "*";
            }
        }
    }
}
