/*
 * A checklist sub-item that can be bound in the UI and stored as JSON. Order, TextTask and
 * IsChecked are serialized. TypeInterface, IsReadOnly and the delete command are JsonIgnore, so
 * they come back at their defaults after deserialization.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class TaskObjSubTask : ObservableObject
    {
        /// <summary>
        /// Not serialized, so every deserialized item starts again at 1.
        /// </summary>
        [JsonIgnore]
        public int TypeInterface { get; set; } = 1;
        public int Order { get; set; }   

        private string _textTask = String.Empty;

        public string TextTask
        {
            get
            {
                return _textTask;
            }
            set
            {
                // Assignment goes through the base class's SetPropertyInterface rather than
                // writing the field directly.
                SetPropertyInterface(ref _textTask, value);

            }
        }

        private bool _isChecked;

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                SetPropertyInterface(ref _isChecked, value);
            }
        }


        private bool _isReadOnly;

        [JsonIgnore]
        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                SetPropertyInterface(ref _isReadOnly, value);
            }
        }
        /// <summary>
        /// The command is not serialized, so it is null on deserialized items until something
        /// assigns it again.
        /// </summary>
        [JsonIgnore]
        public Command<TaskObjSubTask> DeleteSubTaskCommand { get; set; }
    }
}
