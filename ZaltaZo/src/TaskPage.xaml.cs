/*
 * Builds a task detail page: it creates a TaskViewModel, hands its parts to named child views,
 * adds a folders view to the main grid, and inserts a view chosen by the task's workflow type and
 * subtype. Toolbar items are built from the edit rights and server-deletion state, and
 * _vm_TabChangedEvent shows a different set for each value of PositionNow. View-model events are
 * attached once in OnAppearing, guarded by _isInitEvents, and detached by UnsubcribedEvents. Admin
 * changes arrive through the "GMChangeAdmin" message and may rebuild the toolbar.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: ExportFont("MaterialIcons-Regular.ttf", Alias = "MaterialIcons")]
[assembly: ExportFont("MaterialCommunityIcons.ttf", Alias = "MaterialCommunityIcons")]
namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor; it is the source of every binding and toolbar command on the
        /// page.
        /// </summary>
        TaskViewModel _vm;
        /// <summary>
        /// Edit item; it is null when _vm.CanEdit is false, and SetInterfaceCanEdit rebuilds it.
        /// </summary>
        ToolbarItem _toolbarItem;
        /// <summary>
        /// It is null when the task is marked deleted from the server, so that tab then shows no
        /// add button.
        /// </summary>
        ToolbarItem _toolbarPlusItem;
        ToolbarItem _toolOpGroup;
        ToolbarItem _toolOpFolders;
        /// <summary>
        /// Workflow-specific view from TaskWF.GetInterface; it may be null, and then nothing is
        /// added to gridTask.
        /// </summary>
        ContentView _interfaceTask;
        FoldersTemplate _folders;
        /// <summary>
        /// OnAppearing runs each time the page is shown, so this flag keeps handlers from being
        /// attached more than once.
        /// </summary>
        bool _isInitEvents ;

        public TaskPage()
        {
            try
            {

            
            InitializeComponent();

            _vm = new TaskViewModel();
                AppShellRoutes.SetTaskTheme(_vm.TaskInfo.Params.TaskObj.TypeWF);
                BindingContext = _vm;
            messages.BindingContext = _vm.Messages;

                groupInfo.BindingContext = _vm.TaskInfo;
                members.BindingContext = _vm.Members;

                _folders = new FoldersTemplate();
                // The path goes through the page's own BindingContext, so it resolves to
                // BindingContext.Folders.IsVisibleViewModel and follows any later BindingContext
                // change.
                _folders.SetBinding(IsVisibleProperty, new Binding() { Source = this, Path = $"BindingContext.Folders.{nameof(_vm.Folders.IsVisibleViewModel)}" });
                // Places the folders view in row 2, spanning columns 0 to 3 of gridMain.
                Grid.SetColumn(_folders, 0);
                Grid.SetColumnSpan(_folders, 4);
                Grid.SetRow(_folders, 2);
                gridMain.Children.Add(_folders);
                _folders.BindingContext = _vm.Folders;

                // The converters turn the folders' visibility flag into the tab label colour and
                // underline colour, so the folders tab looks selected while it is visible.
                labelFolder.SetBinding(Label.TextColorProperty, new Binding() { Source = _vm, Path = $"{nameof(_vm.Folders)}.{nameof(_vm.Folders.IsVisibleViewModel)}", Converter = new ButtonTabSelectedConverter() }); 
                boxFolder.SetBinding(BackgroundColorProperty, new Binding() { Source = _vm, Path = $"{nameof(_vm.Folders)}.{nameof(_vm.Folders.IsVisibleViewModel)}", Converter = new BoxViewTabSelectedConverter() });


                _interfaceTask = TaskWF.GetInterface(_vm.TaskInfo.Params.TaskObj.TypeWF,_vm.TaskInfo.Params.TaskObj.TypeSubWF);
            if (_interfaceTask != null)
            {
                gridTask.Children.Add(_interfaceTask, 0,0);
                _interfaceTask.BindingContext = _vm.TaskInfo.Params;
            }

            // The toolbar item fields must exist before _vm_TabChangedEvent reads them just below.
            SetInterfaceCanEdit();

                MessagingCenter.Subscribe<object, (string userKey, string user, string rol)>(this, "GMChangeAdmin", ChangeAdmin);

                // Both arguments can be null because the handler reads only _vm.PositionNow.
                _vm_TabChangedEvent(null, null);
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so the page can still be shown with
                // only part of its setup done.
                AppShellViewModel.DatabaseInstance.AddException("65", e.Message);


            }

        }

        /// <summary>
        /// Only rebuilds the item fields and never touches ToolbarItems, so callers must then call
        /// _vm_TabChangedEvent for changes to appear.
        /// </summary>
        private void SetInterfaceCanEdit()
        {
            if (_vm.CanEdit)
            {

                _toolbarItem = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Primary,
                    IconImageSource = new FontImageSource
                    {
                        FontFamily = "MaterialCommunityIcons",
                        Glyph = "喇",
                        Size = 28,
                    },
                    Command = _vm.EditGroupCommand,

                };
            }

            else
            {
                _toolbarItem = null;

            }
            if (_vm.TaskObj.IsDeletedFromServer)
            {
                _toolbarPlusItem = null;
            }
            else
            {
                _toolbarPlusItem = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Primary,
                    IconImageSource = new FontImageSource
                    {
                        FontFamily = "MaterialCommunityIcons",
                        Glyph = "\uF415",
                        Size = 26,
                    },
                    Command = _vm.EditGroupCommand,

                };

            }

            _toolOpFolders = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                IconImageSource = new FontImageSource
                {
                    FontFamily = "MaterialCommunityIcons",
                    Glyph = "\uF1D8",
                    Size = 26,
                },
                Command = _vm.Folders.FolderOptionsCommand
            };

            _toolOpGroup = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                IconImageSource = new FontImageSource
                {
                    FontFamily = "MaterialCommunityIcons",
                    Glyph = "\uF1D8",
                    Size = 26,
                },
                Command = GroupNewViewModel.OpGeneralGroupCommand,
                CommandParameter = _vm.TaskObj,
            };

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AppShellRoutes.SetTaskTheme(_vm.TaskInfo.Params.TaskObj.TypeWF);


            // Attaches the handlers only the first time the page appears.
            if (!_isInitEvents && _vm != null)
            {
                _vm.Messages.MessageAdded += Messages_MessageAdded;
                _vm.TabChangedEvent += _vm_TabChangedEvent;
                _vm.TaskInfo.Params.TabChangedEvent += TaskInfo_TabChangedEvent;
                _vm.Messages.TabChangedEvent += TaskInfo_TabChangedEvent;


                // The cast relies on this type/subtype pair having produced a
                // TaskInfoSimpleTemplate; any other view type would throw here.
                if (_vm.TaskInfo.Params.TaskObj.TypeWF == TaskTypeWFEnum.SimpleTask &&  _vm.TaskInfo.Params.TaskObj.TypeSubWF == TaskSubTypeEnum.None)
                {
                    ((TaskInfoSimpleTemplate)_interfaceTask).GetInterfaceSubtasks().CheckedEvent += TaskPage_CheckedEvent;
                }
                _isInitEvents = true;
            }


            // Each time the page appears with folders visible, the list scrolls to its last
            // position.
            if (_vm.Folders != null && _vm.Folders.IsVisibleViewModel && _folders != null)
            {


                _folders.GoToPositionLast();
            }



        }

        private void TaskInfo_TabChangedEvent(object sender, EventArgs e)
        {

            // The sender carries the target tab index as a boxed int; any other sender type makes
            // the cast throw.
            _vm.ChangeView((int)sender);
        }

        private void Messages_MessageAdded(object sender, EventArgs e)
        {
            // The sender is the position of the added message, which the messages view scrolls to.
            messages.GoToPosition((int)sender);
        }

        /// <summary>
        /// The mirror of the attach block in OnAppearing. It does not reset _isInitEvents, so a
        /// later OnAppearing will not attach the handlers again.
        /// </summary>
        public void UnsubcribedEvents()
        {
            if (_isInitEvents && _vm != null)
            {
                _vm.Messages.MessageAdded -= Messages_MessageAdded;
                _vm.TabChangedEvent -= _vm_TabChangedEvent;
                _vm.TaskInfo.Params.TabChangedEvent -= TaskInfo_TabChangedEvent;
                _vm.Messages.TabChangedEvent -= TaskInfo_TabChangedEvent;
                if (_vm.TaskInfo.Params.TaskObj.TypeWF == TaskTypeWFEnum.SimpleTask && _vm.TaskInfo.Params.TaskObj.TypeSubWF == TaskSubTypeEnum.None)
                {

                    ((TaskInfoSimpleTemplate)_interfaceTask).GetInterfaceSubtasks().CheckedEvent -= TaskPage_CheckedEvent;
                }
            }
        }

        private void _vm_TabChangedEvent(object sender, EventArgs e)
        {
            // Tab 0 shows no items, tab 1 shows edit and group options, tab 2 shows edit, tab 3
            // shows add and folder options, and any other tab shows none. Each case clears first
            // so items never pile up.
            switch (_vm.PositionNow)
            {
                case 0:
                    ToolbarItems.Clear();
                    break;
                case 1:
                    ToolbarItems.Clear();
                    if (_toolbarItem != null)
                    {

                        ToolbarItems.Add(_toolbarItem);
                    }
                    if (_toolOpGroup != null)
                    {

                        ToolbarItems.Add(_toolOpGroup);
                    }

                    break;
                case 2:
                    ToolbarItems.Clear();
                    if (_toolbarItem != null)
                    {

                        ToolbarItems.Add(_toolbarItem);
                    }
                    break;

                case 3:
                    ToolbarItems.Clear();
                    if (_toolbarPlusItem != null)
                    {

                        ToolbarItems.Add(_toolbarPlusItem);
                    }
                    if (_toolOpFolders != null)
                    {

                        ToolbarItems.Add(_toolOpFolders);
                    }
                    break;
                default:
                    ToolbarItems.Clear();
                    break;
            }
        }

        public void ChangeAdmin(object sender, (string userKey, string user, string rol) change)
        {

            // The handler runs its work on the main thread because it changes ToolbarItems and
            // bound view-model state.
            Device.BeginInvokeOnMainThread(() =>
            {
                var changeRol = _vm.Members.ChangeRol(change.userKey, change.user, change.rol, true);
                // When ChangeRol reports no change, nothing else is re-evaluated.
                if (!changeRol)
                {
                    return;
                }
                bool lastCanEdit = _vm.CanEdit;
                _vm.CanEditEvaluate();
                // The toolbar is rebuilt only when the edit right actually flips. For example,
                // when true becomes false, _toolbarItem becomes null and tab 1 then shows only the
                // group options item.
                if (lastCanEdit != _vm.CanEdit)
                {
                    SetInterfaceCanEdit();
                    _vm_TabChangedEvent(null, null);

                }
            });

        }
        private void TaskPage_CheckedEvent(object sender, EventArgs e)
        {
            // Serialises the template's current subtasks into the task object, then runs the save
            // command; the null-conditional skips saving when no command is set.
            _vm.TaskInfo.Params.TaskObj.JsonSubTasks = ((TaskInfoSimpleTemplate)_interfaceTask).GetJsonSubTasks();
            _vm.TaskInfo.Params.SaveSubTasksCommand?.Execute(null);
        }
    }
}
