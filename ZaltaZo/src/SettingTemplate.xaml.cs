using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingTemplate : ContentView
    {
        SettingViewModel _vm;
        public SettingTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Caches the binding context so OnAppearing and OnDisappearing can reach it; any
            // non-null context of another type makes the cast throw.
            _vm = (SettingViewModel)BindingContext;
        }

        /// <summary>
        /// Converts the chat font size setting through SizeEnum.GetSize and applies it to the
        /// chatExample preview.
        /// </summary>
        void _vm_SizeFontChatChanged(object sender, EventArgs e)
        {
            chatExample.BodyFontSize = SizeEnum.GetSize(_vm.Setting.SizeFontChat);
        }

        /// <summary>
        /// Needs a binding context set first; pairing it with OnDisappearing removes the handler
        /// again, so the view model stops updating this view.
        /// </summary>
        public void OnAppearing()
        {
            _vm.SizeFontChatChanged += _vm_SizeFontChatChanged;
        }

        public void OnDisappearing()
        {
            _vm.SizeFontChatChanged -= _vm_SizeFontChatChanged;
        }
    }
}
