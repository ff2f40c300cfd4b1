/*
 * Holds a place, address, coordinates and search distance, and converts them to and from one
 * ';'-separated string of the form place;address;latitude;longitude;distance. ProcessPositon
 * writes each coordinate in a '#'-separated sign, integer and fraction form, and
 * ConvertStringToDouble reads it back as a decimal string. InitLocation fills the object from such
 * a string and clears fields that hold the placeholder texts GetPlaceBody and GetAddressBody show
 * for empty values. GetLocation writes the object back out, and the static helpers wrap these
 * steps for callers that only have the string.
 */
using ZaltaZo.Resx;
using System;
using Xamarin.Essentials;

namespace ZaltaZo
{
    public class LocationPelican : ObservableObject
    {
        #region Variables
        private string _place = string.Empty;

        private string _address = string.Empty;

        private string _latitude = string.Empty;

        private string _longitude = string.Empty;

        /// <summary>
        /// Used when the string has no fifth field.
        /// </summary>
        private int _distance = 500;
        #endregion

        #region Properties
        public string Place
        {
            get
            {
                return _place;
            }
            set
            {
                // Place and Address are trimmed and null is stored as empty; the coordinate
                // strings are kept as given.
                SetProperty(ref _place, string.IsNullOrEmpty(value) ? string.Empty : value.Trim());
            }
        }

        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                SetProperty(ref _address, string.IsNullOrEmpty(value) ? string.Empty : value.Trim());
            }
        }

        public string Latitude
        {
            get
            {
                return _latitude;
            }
            set
            {
                SetProperty(ref _latitude, value);
            }
        }

        public string Longitude
        {
            get
            {
                return _longitude;
            }
            set
            {
                SetProperty(ref _longitude, value);
            }
        }

        public int Distance
        {
            get
            {
                return _distance;
            }
            set
            {
                SetProperty(ref _distance, value);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Encodes a coordinate as sign#integer#fraction, with sign "1" for zero or positive and
        /// "0" for negative. For "-3.25", d is -3.25, the integer part is 3, and the fraction 0.25
        /// has the text "0.25". Dropping its first two characters (the leading zero and the decimal
        /// separator) leaves "25", so the result is "0#3#25".
        /// </summary>
        private string ProcessPositon(string positon)
        {
            try
            {

                if (string.IsNullOrEmpty(positon))
                {
                    return string.Empty;
                }
                double d = Convert.ToDouble(positon);
                string ret = string.Empty;
                if (d >= 0)
                {
                    ret = "1";
                }
                else
                {
                    ret = "0";
                }
                double numBeforeComa = Math.Truncate(Math.Abs(d));
                string aa = (Math.Abs(d) - numBeforeComa).ToString().Substring(2);
                ret = ret + '#' + numBeforeComa.ToString() + '#' + aa.ToString();
                return ret;
            }
            catch (Exception)
            {
                // Empty input and any conversion or formatting error both give an empty string.
                return string.Empty;
            }
        }

        /// <summary>
        /// Reverses ProcessPositon: the fraction digits are divided by 1 followed by as many zeros
        /// as they have digits. So "0#3#25" gives 3 + 25/100 = 3.25, returned as "-3.25" because
        /// the sign field is not "1".
        /// </summary>
        private string ConvertStringToDouble(string s)
        {
            try
            {
                if (string.IsNullOrEmpty(s))
                {
                    return string.Empty;
                }
                string[] a = s.Split('#');
                // Fewer than three fields, like empty input or a conversion error, gives an empty
                // string.
                if (a.Length < 3)
                {
                    return string.Empty;
                }
                string d = "1";

                for (int i = 0; i < a[2].Length; i++)
                {
                    d = d + "0";
                }
                double d1 = Convert.ToDouble(a[1]) + Convert.ToDouble(a[2]) / Convert.ToDouble(d);
                if (a[0] == "1")
                {
                    return d1.ToString();
                }
                return ((-1) * d1).ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        //Place ; addressView ; latitude ; longitud ; distance
        public Location InitLocation(string addressMap)
        {
            // Returns a Location only when both coordinates decode to non-empty strings, otherwise
            // null. On any exception it also returns null, and fields assigned before the
            // exception keep their new values.
            try
            {
                if (string.IsNullOrEmpty(addressMap))
                {
                    return null;
                }
                string[] vec = addressMap.Split(';');
                if (vec.Length > 0)
                {
                    Place = vec[0];
                    // The placeholder shown for an empty place is turned back into an empty value
                    // so it is not kept as real text.
                    if (Place == AppResources.LocationOption)
                    {
                        Place = string.Empty;
                    }
                }

                if (vec.Length > 1)
                {
                    Address = vec[1];
                    if (Address == AppResources.LocationViewMap)
                    {
                        Address = string.Empty;
                    }
                }

                if (vec.Length > 2)
                {
                    Latitude = ConvertStringToDouble(vec[2]);
                }
                if (vec.Length > 3)
                {
                    Longitude = ConvertStringToDouble(vec[3]);
                }
                if (vec.Length > 4)
                {
                    // A non-numeric distance throws, so the method returns null even though the
                    // coordinates were already read.
                    Distance = Convert.ToInt32(vec[4]);
                }

                if (!string.IsNullOrEmpty(Latitude) && !string.IsNullOrEmpty(Longitude))
                {
                    return new Location(Convert.ToDouble(Latitude), Convert.ToDouble(Longitude));
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Produces the string InitLocation reads; empty coordinates are written as empty fields.
        /// </summary>
        public string GetLocation()
        {
            // A ';' in place or address is written as ',' so that the later fields keep their positions.
            return _place.Replace(';', ',') + ";" + _address.Replace(';', ',') + ";" + ProcessPositon(Latitude) + ";" + ProcessPositon(Longitude) + ";" + Distance.ToString();
        }

        /// <summary>
        /// Returns the texts to show for a location string, with placeholders for an empty place or
        /// address; an empty string gives two empty values instead.
        /// </summary>
        public static (string place, string address) GetBodyMessage(string addressMap)
        {
            if (string.IsNullOrEmpty(addressMap))
            {
                return (string.Empty, string.Empty);
            }
            LocationPelican loca = new LocationPelican();
            loca.InitLocation(addressMap);

            return GetBodyMessage(loca);

        }

        public static (string place, string address) GetBodyMessage(LocationPelican locationPelican)
        {
            string place1 = locationPelican.GetPlaceBody();

            string address = locationPelican.GetAddressBody();

            return (place1, address);

        }

        public string GetAddressBody()
        {
            if (string.IsNullOrEmpty(Address))
            {
                return AppResources.LocationViewMap;
            }
            return Address;
        }

        public string GetPlaceBody()
        {
            if (string.IsNullOrEmpty(Place))
            {
                return AppResources.LocationOption;
            }
            return Place;
        }

        /// <summary>
        /// Returns the editable place and address. When addressMap is empty, the given place is
        /// passed back with an empty address; otherwise the place argument is not used.
        /// </summary>
        public static (string place, string address) GetBodyField(string place, string addressMap)
        {
            if (string.IsNullOrEmpty(addressMap))
            {
                return (place, string.Empty);
            }
            LocationPelican loca = new LocationPelican();
            loca.InitLocation(addressMap);
            return (loca.Place, loca.Address);
        }

        /// <summary>
        /// Keeps coordinates and distance from addressMap, replaces place and address with the
        /// edited values (trimmed by the setters), and re-encodes the whole string.
        /// </summary>
        public static string GetBodyFieldAfterEdit(string place, string addressview, string addressMap)
        {
            LocationPelican loca = new LocationPelican();
            loca.InitLocation(addressMap);
            loca.Place = place;
            loca.Address = addressview;
            return loca.GetLocation();
        }

        public static LocationPelican GetLocationPelican(string addressMap)
        {
            LocationPelican ret = new LocationPelican();
            ret.InitLocation(addressMap);
            return ret;
        }

        /// <summary>
        /// True when both coordinate strings are non-empty; it does not check that they parse.
        /// </summary>
        public bool HasPosition()
        {
            return (!string.IsNullOrEmpty(Longitude) && !string.IsNullOrEmpty(Latitude));
        }
        #endregion
    }
}
