using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Colour of a profile. Bound to a page's ProfileTypeView, contacts take the person colour and
    /// own profiles the profile colour; bound to an IdProfile, the default profile "1" takes the
    /// profile colour and the other profiles a grey.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ProfileColorConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            if (value is ProfileTypeView typeView)
            {
                if (typeView == ProfileTypeView.Contact || typeView == ProfileTypeView.NewContact)
                {
                    return ResourceHelper.FindResource<Color>("ColorGroupDialog2");
                }
                return ResourceHelper.FindResource<Color>("ColorProfile");
            }
            if (value?.ToString() == "1")
            {
                return ResourceHelper.FindResource<Color>("ColorProfile");
            }
            return ResourceHelper.FindResource<Color>("Gray40");
        }

        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
