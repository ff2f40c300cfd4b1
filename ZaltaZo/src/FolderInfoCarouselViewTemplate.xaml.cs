/*
 * Content view that, when bound to an editable folder view model whose folder has no KeyGroup,
 * subscribes once to its item-added event and moves the carousel to the newest item. ClearEvents
 * detaches the handler from the view model it was attached to, which keeps a reference to this
 * view until then.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderInfoCarouselViewTemplate : ContentView
    {
		private FolderEditionViewModel _vm;
        private bool _eventAdded;
        /// <summary>
        /// Kept apart from _vm because later binding contexts replace _vm while the handler stays
        /// on this one.
        /// </summary>
        private FolderEditionViewModel _subscribedVm;

        public FolderInfoCarouselViewTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _vm = this.BindingContext as FolderEditionViewModel;
            // The _eventAdded flag blocks a second subscription until ClearEvents resets it.
            if(_vm != null && !_vm.IsReadOnly && !_eventAdded && string.IsNullOrEmpty(_vm.Folder.KeyGroup))
            {
                _vm.ItemAddedEvent += _vm_ItemAddedEvent;
                _subscribedVm = _vm;
                _eventAdded = true;
            }
        }

        void _vm_ItemAddedEvent(object sender, EventArgs e)
        {
            if (_vm != null && _vm.ItemsList.Count > 0 && string.IsNullOrEmpty(_vm.Folder.KeyGroup))
            { 
                // Count - 1 picks the newest entry, e.g. three items select index 2.
                listItems.CurrentItem = _vm.ItemsList[_vm.ItemsList.Count - 1];
            }
        }

        public void ClearEvents()
        {
            if (_eventAdded)
            {
                _subscribedVm.ItemAddedEvent -= _vm_ItemAddedEvent;
                _subscribedVm = null;
                _eventAdded = false;
            }
        }
    }
}
