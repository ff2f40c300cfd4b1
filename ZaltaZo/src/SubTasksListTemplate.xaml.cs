/*
 * Shows an editable list of subtasks in a grid, loaded from a JSON string and serialized back to
 * one. The Subtasks property feeds LoadSubTask, which deserializes into _subTasks and rebuilds the
 * grid between its first row and its last row, which holds labelNew. AddSubTask, the tap handler
 * and DeleteSubtaskAndRow keep _subTasks and the grid in step: list item i is grid child i+2 and
 * sits in row i+1. IsReadOnly and TypeInterface are copied onto every item, and read-only mode
 * hides rows by setting their height to zero. Adding or deleting sets HasChanges, and checklist
 * items (TypeInterface 2) raise CheckedEvent through one shared command.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;

namespace ZaltaZo
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubTasksListTemplate : ContentView 
    {
        /// <summary>
        /// Shared by every item. Each TaskObjSubTask holds it, so deleting an item calls
        /// DeleteSubtaskAndRow with that item.
        /// </summary>
        Command<TaskObjSubTask> _deleteSubtaskCommand;
        /// <summary>
        /// Attached to SubTaskTemplate views only when TypeInterface is 2.
        /// </summary>
        Command _checkedCommand;

        /// <summary>
        /// Raised by CheckedItem with null EventArgs.
        /// </summary>
        public event EventHandler CheckedEvent;

        public SubTasksListTemplate()
        {
            _deleteSubtaskCommand = new Command<TaskObjSubTask>((t) => DeleteSubtaskAndRow(t));
            _checkedCommand = new Command(() => CheckedItem());

            InitializeComponent();
        }

        #region IsReadOnly
        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create(
                nameof(IsReadOnly),
                typeof(bool),
                typeof(SubTasksListTemplate),
                false,
                BindingMode.TwoWay,
                propertyChanged: SetIsReadOnly
            ); 

        static void SetIsReadOnly(BindableObject bindable, object oldValue, object newValue)
        {
            SubTasksListTemplate template = bindable as SubTasksListTemplate;

            if (template != null)
            {
                // _subTasks has a field initializer, so it is not null here even when this
                // callback runs from InitializeComponent.
                foreach (TaskObjSubTask subTask in template._subTasks)
                {
                    subTask.IsReadOnly = (bool) newValue;
                }

                if ((bool) newValue)
                {
                    template.SetReadOnly();
                }
                else
                {
                    // Leaving read-only sets the header row, the first subtask row and the add row
                    // back to star height, undoing the zero heights from SetReadOnly.
                    template.gridSubtasks.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                    template.gridSubtasks.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                    template.gridSubtasks.RowDefinitions[template.gridSubtasks.RowDefinitions.Count - 1].Height = new GridLength(1, GridUnitType.Star);
                }
            }
        }


        /// <summary>
        /// In read-only mode rows 0 and 1 show only when subtasks exist and collapse to zero
        /// otherwise. The last row is always collapsed.
        /// </summary>
        void SetReadOnly()
        {
            if (_subTasks.Count > 0)
            {
                gridSubtasks.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                gridSubtasks.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                gridSubtasks.RowDefinitions[0].Height = new GridLength(0);
                gridSubtasks.RowDefinitions[1].Height = new GridLength(0);
            }

            // The last row holds labelNew, so collapsing it hides the add action while read-only.
            gridSubtasks.RowDefinitions[gridSubtasks.RowDefinitions.Count - 1].Height = new GridLength(0);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }
        #endregion

        #region TypeInterface
        public static readonly BindableProperty TypeInterfaceProperty =
            BindableProperty.Create(
                nameof(TypeInterface),
                typeof(int),
                typeof(SubTasksListTemplate),
                1,
                BindingMode.TwoWay,
                propertyChanged: SetTypeInterface
            );

        static void SetTypeInterface(BindableObject bindable, object oldValue, object newValue)
        {
            SubTasksListTemplate template = bindable as SubTasksListTemplate;

            if (template != null)
            {
                int newTypeInterface = (int) newValue;

                foreach (TaskObjSubTask subTask in template._subTasks)
                {
                    subTask.TypeInterface = newTypeInterface;
                }

                // Existing checklist views need the checked command as well.
                foreach (View v in template.gridSubtasks.Children)
                {
                    // The command is assigned only when the new value is 2. Views keep a command
                    // assigned earlier if the value later changes away from 2.
                    if (newTypeInterface == 2 && v is SubTaskTemplate subTaskTemplate)
                    {
                        subTaskTemplate.CheckedChangedCommand = template._checkedCommand;
                    }
                }
            }
        }

        public int TypeInterface
        {
            get => (int)GetValue(TypeInterfaceProperty);
            set => SetValue(TypeInterfaceProperty, value);
        }
        #endregion

        #region Subtask
        public static readonly BindableProperty SubtasksProperty =
            BindableProperty.Create(
                nameof(Subtasks),
                typeof(string),
                typeof(SubTasksListTemplate),
                string.Empty,
                BindingMode.OneWay,
                propertyChanged: SetSubtasks
            );

        public string Subtasks
        {
            get => (string)GetValue(SubtasksProperty);
            set => SetValue(SubtasksProperty, value);
        }

        static void SetSubtasks(BindableObject bindable, object oldValue, object newValue)
        {
            SubTasksListTemplate template = bindable as SubTasksListTemplate;

            // Reloads only when the incoming JSON differs from the current serialized list, so a
            // bound value that echoes GetJsonSubTasks does not rebuild the grid.
            if (template != null && template.GetJsonSubTasks() != newValue?.ToString())
            {
                template.LoadSubTask(newValue?.ToString());
            }
        }
        #endregion

        #region HasChanges
        public static readonly BindableProperty HasChangesProperty =
            BindableProperty.Create(
                nameof(HasChanges),
                typeof(bool),
                typeof(SubTasksListTemplate),
                false,
                BindingMode.OneWay
            );

        public bool HasChanges
        {
            get => (bool)GetValue(HasChangesProperty);
            set => SetValue(HasChangesProperty, value);
        }
        #endregion
        

        List<TaskObjSubTask> _subTasks = new List<TaskObjSubTask>();

        /// <summary>
        /// Replaces _subTasks with the parsed JSON (an empty string gives an empty list) and
        /// rebuilds every subtask row and view. Existing views are discarded, not reused.
        /// </summary>
        void LoadSubTask(String jsonSubtasks)
        {
            int countBeforeClear = _subTasks.Count;

            _subTasks.Clear();
            if (!string.IsNullOrEmpty(jsonSubtasks))
            {
                foreach (TaskObjSubTask subTask in JsonConvert.DeserializeObject<List<TaskObjSubTask>>(jsonSubtasks))
                {
                    _subTasks.Add(subTask);
                }
            }

            // Runs only when the item count changed, so the zero-height rule follows the new
            // count. For example, going from 0 to 3 items makes rows 0 and 1 visible again.
            if (countBeforeClear != _subTasks.Count && IsReadOnly)
            {
                SetReadOnly();
            }

            int initialRowDefinitionsCount = gridSubtasks.RowDefinitions.Count;
            // Remover RowDefinitions(do 1:Atividade até N-1:Add New)
            List<RowDefinition> rowDefinitionsToRemove = new List<RowDefinition>();
            // Keeps row 0 and the last row. With 5 rows, indices 1 to 3 are collected. They are
            // removed afterwards because removing inside this loop would shift the indices.
            for (int i = 1; i < initialRowDefinitionsCount - 1; i++)
            {
                rowDefinitionsToRemove.Add(gridSubtasks.RowDefinitions[i]);
            }

            foreach (RowDefinition rd in rowDefinitionsToRemove)
            {
                gridSubtasks.RowDefinitions.Remove(rd);
            }

            // Remover Controls Subtasks/Label1
            List<View> viewsToRemove = new List<View>();
            // The first two children stay. Every child after them is a subtask view and is
            // removed.
            for (int i = 2; i < gridSubtasks.Children.Count; i++)
            {
                viewsToRemove.Add(gridSubtasks.Children[i]);
            }

            foreach (View v in viewsToRemove)
            {
                gridSubtasks.Children.Remove(v);
            }

            // Carregar tudo novamente
            foreach (TaskObjSubTask taskObjSubTask in _subTasks)
            {
                // Each item gets the shared delete command and the current mode before its view is
                // built, because AddSubTask reads TypeInterface from the item.
                taskObjSubTask.DeleteSubTaskCommand = _deleteSubtaskCommand;
                taskObjSubTask.IsReadOnly = IsReadOnly;
                taskObjSubTask.TypeInterface = TypeInterface;
                AddSubTask(taskObjSubTask);
            }
        }

        void AddSubTask(TaskObjSubTask taskObjSubTask)
        {
            // Adicionar RowDefinition
            RowDefinition rowDefinition = new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) };
            // Inserts before the last row, clamped to 0. With 2 rows the insert is at index 0,
            // leaving 3 rows. The view then goes to row 1 and labelNew to row 2. Each later add
            // puts its view one row further down.
            gridSubtasks.RowDefinitions.Insert(
                gridSubtasks.RowDefinitions.Count - 2 < 0 ? 0 : gridSubtasks.RowDefinitions.Count - 2,
                rowDefinition);

            // Adicionar Controls
            SubTaskTemplate subTaskTemplate = new SubTaskTemplate()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            subTaskTemplate.BindingContext = taskObjSubTask;

            // Tarefa Checklist: atribuir Command de Checked
            if (taskObjSubTask.TypeInterface == 2)
            {
                subTaskTemplate.CheckedChangedCommand = _checkedCommand;
            }

            // Row Count-2 is the row just above labelNew, so each view is added after the ones
            // before it.
            gridSubtasks.Children.Add(subTaskTemplate, 0, 
                gridSubtasks.RowDefinitions.Count - 2);

            // Mantém a label de add no final
            Grid.SetColumn(labelNew, 0);
            Grid.SetRow(labelNew, gridSubtasks.RowDefinitions.Count - 1);

            // Also set for each item LoadSubTask adds, so a reload with items marks changes too.
            HasChanges = true;
        }

        /// <summary>
        /// Returns the highest Order plus one, counting up from 0. An empty list gives 1; Orders 2
        /// and 5 give 6. Negative Orders never lower the result below 1.
        /// </summary>
        int GetMaxSubTask()
        {
            // Obter o maior Order entre os subtasks

            int newOrder = 0;

            foreach (TaskObjSubTask subTask in _subTasks)
            {
                if (subTask.Order > newOrder)
                {
                    newOrder = subTask.Order;
                }
            }

            return newOrder + 1;
        }

        /// <summary>
        /// Adds an empty, unchecked item that uses the next Order and the control's current mode.
        /// GetJsonSubTasks leaves it out until its text is not blank.
        /// </summary>
        void TapGestureRecognizer_Tapped(Object sender, EventArgs e)
        {
            // Adicionar TaskObjSubTask

            TaskObjSubTask taskObjSubTask = new TaskObjSubTask()
            {
                IsChecked = false,
                Order = GetMaxSubTask(),
                TextTask = string.Empty,
                IsReadOnly = IsReadOnly,
                DeleteSubTaskCommand = _deleteSubtaskCommand,
                TypeInterface = TypeInterface
            };

            _subTasks.Add(taskObjSubTask);

            AddSubTask(taskObjSubTask);
        }

       
        /// <summary>
        /// Depends on the index alignment: deleting list index 2 removes child 4 and row 3. If no
        /// item matches, the grid and HasChanges stay as they are.
        /// </summary>
        void DeleteSubtaskAndRow(TaskObjSubTask t)
        {
            // Obter indice de _subTasks conforme Order
            int subTaskIndex = DeleteSubtask(t);

            // Remover Rows e Children
            if (subTaskIndex >= 0)
            {
                gridSubtasks.Children.RemoveAt(subTaskIndex + 2);
                gridSubtasks.RowDefinitions.RemoveAt(subTaskIndex + 1);

                int child_Index_SubTaskTemplate = 1;

                // Renumbers rows after the removal. Subtask views get rows 1, 2, 3 and so on in
                // child order. Any other child goes to row Children.Count-1.
                for (int child_Index = 2; child_Index < gridSubtasks.Children.Count; child_Index++)
                {
                    // Compares the runtime type name as a string, so only views whose type is
                    // named exactly SubTaskTemplate count as subtask rows.
                    if (gridSubtasks.Children[child_Index].GetType().Name == "SubTaskTemplate")
                    {
                        Grid.SetColumn(gridSubtasks.Children[child_Index], 0);
                        Grid.SetRow(gridSubtasks.Children[child_Index], child_Index_SubTaskTemplate);

                        child_Index_SubTaskTemplate++;
                    }
                    else
                    {
                        Grid.SetColumn(gridSubtasks.Children[child_Index], 0);
                        Grid.SetRow(gridSubtasks.Children[child_Index], gridSubtasks.Children.Count - 1);
                    }
                }

                // Moves labelNew back to the last row, which has one fewer row now.
                Grid.SetRow(labelNew, gridSubtasks.RowDefinitions.Count - 1);

                // Marcar mudanças
                HasChanges = true;
            }
        }

        /// <summary>
        /// Matches by Order, not by reference, and removes only the first match. If Orders repeat,
        /// later duplicates stay. Returns the removed index, or -1 when nothing matches.
        /// </summary>
        int DeleteSubtask(TaskObjSubTask t)
        {
            for (int i = 0; i < _subTasks.Count; i++)
            {
                if (_subTasks[i].Order == t.Order)
                {
                    _subTasks.RemoveAt(i);
                    
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Serializes only items whose text has something other than whitespace. An empty list
        /// gives "[]". SetSubtasks also uses this result to detect echoed values.
        /// </summary>
        public string GetJsonSubTasks()
        {
            List <TaskObjSubTask> _subList = new List<TaskObjSubTask>();

            if (_subTasks != null)
            {
                foreach (TaskObjSubTask item in _subTasks)
                {
                    if (!string.IsNullOrEmpty(item.TextTask) && !string.IsNullOrEmpty(item.TextTask.Trim()))                    
                        _subList.Add(item);
                    
                }
            }

            return JsonConvert.SerializeObject(_subList);
        }


        /// <summary>
        /// Runs through _checkedCommand whenever a checklist view reports a change to its checked
        /// state.
        /// </summary>
        void CheckedItem()
        {
            CheckedEvent?.Invoke(this, null);
        }
    }
}
