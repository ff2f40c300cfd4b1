/*
 * Acts as a XAML markup extension that returns the AppResources string for Key; ContentProperty
 * lets the key be written positionally in the markup.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZaltaZo.Resx;

namespace ZaltaZo
{
    [ContentProperty("Key")]
    public class Translate : IMarkupExtension<string>
    {
        public string Key { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            try
            {
                // A key that is not in the resources returns null; a null Key makes GetString
                // throw, and that turns into "#Error".
                return AppResources.ResourceManager.GetString(Key);
            }
            catch (Exception)
            {
                return "#Error";
            }
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return (this as IMarkupExtension<string>).ProvideValue(serviceProvider);
        }
    }
}
