/*
 * Builds a task editing page from shell navigation state. The constructor chooses how to create
 * the view model, applies the task type's theme, then places a type-specific view in the grid,
 * bound to the view model's parameters. The theme is reapplied on each appearance, and the button
 * copies sub-task JSON into the task before saving.
 */
using System;
using ZaltaZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskEditionPage : ContentPage
    {
        private TaskEditionViewModel _vm;
        private ContentView _interfaceTask;

        public TaskEditionPage()
        {
            try
            {
                // With no task guid, a TaskObj passed as the navigation parameter is edited;
                // otherwise the type or subtype identifiers create the view model.
                var (guidTask, idTypeWf, idSubTypeWf) = AppShellViewModel.GetGroup();

                if (String.IsNullOrEmpty(guidTask))
                {
                    if (!(AppShellViewModel.GetParameterObject() is TaskObj taskObj))
                    {
                        // Leaves _vm null, so the page shows nothing bound.
                        return;
                    }

                    _vm = new TaskEditionViewModel(taskObj, false);
                }
                else
                {
                    if (String.IsNullOrEmpty(idTypeWf))
                    {
                        _vm = new TaskEditionViewModel(idSubTypeWf);
                    }
                    else
                    {
                        _vm = new TaskEditionViewModel(idTypeWf, false, true, AppShellViewModel.GetParameterBool());
                    }
                }

                AppShellRoutes.SetTaskTheme(_vm.Params.TaskObj.TypeWF);

                InitializeComponent();

                BindingContext = _vm;

                _interfaceTask = TaskWF.GetInterface(_vm.Params.TaskObj.TypeWF, _vm.Params.TaskObj.TypeSubWF);

                // When no view exists for this type and subtype, the grid stays empty.
                if (_interfaceTask == null) return;

                gridTask.Children.Add(_interfaceTask, 0, 0);

                _interfaceTask.BindingContext = _vm.Params;
            }
            catch (Exception)
            {
                // Any construction failure is shown in a dialog instead of escaping the
                // constructor.
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "60"));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Covers an early return or failure in the constructor.
            if (_vm == null) return;
            AppShellRoutes.SetTaskTheme(_vm.Params.TaskObj.TypeWF);
        }


        public void UnsubscribedEvents()
        {
        }

        
        private void Button_Clicked(object sender, EventArgs e)
        {
            if (_vm.SaveCommand == null) return;

            // Only a simple task without a subtype reads sub-tasks from the view, which then must
            // be a TaskInfoSimpleTemplate for the cast to succeed.
            if (_vm.Params.TaskObj.TypeWF == TaskTypeWFEnum.SimpleTask && _vm.Params.TaskObj.TypeSubWF == TaskSubTypeEnum.None)
            {
                _vm.Params.TaskObj.JsonSubTasks = ((TaskInfoSimpleTemplate)_interfaceTask).GetJsonSubTasks();
            }

            _vm.SaveCommand.Execute(null);
        }

    }
}
