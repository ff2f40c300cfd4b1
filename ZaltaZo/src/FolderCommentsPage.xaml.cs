/*
 * Shows a folder's comments as a chat list with an input control under it, picked by platform and
 * by the DesignCurve setting. The constructor builds that control and a new
 * FolderCommentsViewModel as binding context. OnAppearing subscribes once to the view model's
 * MessageAdded event, whose handler scrolls the list to its last message. UnsubcribedEvents
 * detaches the handler, and the close button navigates back and sets IsVisibleViewModel on the
 * view model's ParentPage.
 */
using ZaltaZo.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderCommentsPage : ContentPage
    {
        /// <summary>
        /// Assigned at the end of the constructor, so the handlers below rely on it being set.
        /// </summary>
        FolderCommentsViewModel _vm;

        public FolderCommentsPage()
        {
            InitializeComponent();

            // DesignCurve selects the curved editor control; when it is false the box variant is
            // used.
            SettingApp setting = AppShellViewModel.DatabaseInstance.Settings;

            if (Device.RuntimePlatform == Device.iOS)
            {
                if (setting.DesignCurve)
                {
                    ChatEditorControl _chatControl = new ChatEditorControl();
                    _chatControl.EntryPlaceholder = AppResources.CommentEntry;
                    _chatControl.IsVisiblePlus = false;
                    // Visibility follows Folder.IsMessageEnabled on the page's binding context,
                    // which the control inherits once _vm is assigned below.
                    _chatControl.SetBinding(ChatEditorControl.IsVisibleProperty, new Binding("Folder.IsMessageEnabled"));
                    // Only the iOS controls are handed the collection view; the Android variants
                    // are not given it.
                    _chatControl.CV = collectionView;
                    // Placed in column 0, row 1 of gridMessages.
                    gridMessages.Children.Add(_chatControl, 0, 1);
                }
                else
                {
                    ChatEditorBoxControl _chatControl = new ChatEditorBoxControl();
                    _chatControl.EntryPlaceholder = AppResources.CommentEntry;
                    _chatControl.IsVisiblePlus = false;
                    _chatControl.SetBinding(ChatEditorControl.IsVisibleProperty, new Binding("Folder.IsMessageEnabled"));
                    _chatControl.CV = collectionView;
                    gridMessages.Children.Add(_chatControl, 0, 1);
                }
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                if (setting.DesignCurve)
                {
                    ChatEditor2Control _chatControl = new ChatEditor2Control();
                    _chatControl.EntryPlaceholder = AppResources.CommentEntry;
                    _chatControl.IsVisiblePlus = false;
                    _chatControl.SetBinding(ChatEditorControl.IsVisibleProperty, new Binding("Folder.IsMessageEnabled"));
                    gridMessages.Children.Add(_chatControl, 0, 1);
                }
                else
                {
                    ChatEditor2BoxControl _chatControl = new ChatEditor2BoxControl();
                    _chatControl.EntryPlaceholder = AppResources.CommentEntry;
                    _chatControl.IsVisiblePlus = false;
                    _chatControl.SetBinding(ChatEditorControl.IsVisibleProperty, new Binding("Folder.IsMessageEnabled"));
                    gridMessages.Children.Add(_chatControl, 0, 1);
                }
            }

            _vm = new FolderCommentsViewModel();
            BindingContext = _vm;
        }

        private void _vm_MessageAdded(object sender, EventArgs e)
        {
            // Without this check an empty list would give a scroll index of -1.
            if (_vm.Messages.Count == 0) return;
            try
            {
                // The scroll runs after one second, not at once, and returning false makes the
                // timer fire only once; with 5 messages it scrolls to index 4.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    collectionView.ScrollTo(_vm.Messages.Count - 1, position: ScrollToPosition.End, animate: false);
                    return false;
                });

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// OnAppearing can run each time the page is shown, so this flag keeps the handler from
        /// being attached more than once.
        /// </summary>
        bool _isInitEvents = false;
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!_isInitEvents)
            {
                _vm.MessageAdded += _vm_MessageAdded;
                _isInitEvents = true;
            };
        }

        public void UnsubcribedEvents()
        {
            // Detaches only when OnAppearing has attached the handler.
            if (_vm != null && _isInitEvents)
            {
                _vm.MessageAdded -= _vm_MessageAdded;
            }
        }

        async void OnCloseButtonClicked(object sender, EventArgs args)
        {
            // Navigates back one level, then sets IsVisibleViewModel on the parent page when one
            // is set.
            await Shell.Current.GoToAsync("..");
            if (_vm.ParentPage != null)
            {
                _vm.ParentPage.IsVisibleViewModel = true;
            }
        }
    }
}
