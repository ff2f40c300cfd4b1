/*
 * Defines a Xamarin.Forms content view whose layout is declared in its XAML file, which is
 * compiled ahead of time.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
        public partial class GroupListSimpleTemplate : ContentView
        {
            public GroupListSimpleTemplate()
            {
                // Loads the elements declared in the XAML; without this call the view stays empty.
                InitializeComponent();
            }
        }
}
