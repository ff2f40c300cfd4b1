/*
 * Code-behind whose constructor loads this dictionary's XAML-declared resources through
 * InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Shapes;

namespace ZaltaZo
{
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            InitializeComponent();
        }
    }
}
