/*
 * Copies a fixed set of task fields into a JSON snapshot and writes such a snapshot back onto a
 * TaskObj. GetJsonTaskRepeat fills a TaskObjRepeat from a TaskObj and serializes it with Json.NET.
 * CopyToTaskObj does the reverse, except that the state and the assignee are only overwritten when
 * the snapshot has a non-empty value. GetKeyGroupOriginal cuts a group key down to its first two
 * underscore-separated parts.
 */
using Newtonsoft.Json;
using ZaltaZo.Resx;
using SQLite;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace ZaltaZo
{
    public class TaskObjRepeat
    {
        public string KeyGroup { get; set; }
        /// <summary>
        /// When JSON lacking this property is deserialized, Json.NET leaves this initializer value
        /// in place.
        /// </summary>
        public string StateTaskObj { get; set; } = StateTaskObjEnum.GetStateProposalId();
        public string FinishedBy { get; set; } = string.Empty;
        public string AssignedTo { get; set; }= string.Empty;
        public DateTime? WhenStart { get; set; }
        public string Comments { get; set; }
        public DateTime? WhenFinished { get; set; }
        public string JsonSubTasks { get; set; } = string.Empty;
        public DateTime? WhenIsWasArchived { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }

        public string Duration { get; set; }
        public string Priority { get; set; }
        public string Place { get; set; }
        public string Address { get; set; }


        public static string GetJsonTaskRepeat(TaskObj taskObj)
        {
            TaskObjRepeat repeat = new TaskObjRepeat()
            {
                KeyGroup = taskObj.KeyGroup,
                WhenStart = taskObj.WhenStart,
                FinishedBy = taskObj.FinishedBy,
                Comments = taskObj.Comments,
                WhenFinished = taskObj.WhenFinished,
                JsonSubTasks = taskObj.JsonSubTasks,
                AssignedTo = taskObj.AssignedTo,
                StateTaskObj = taskObj.StateTaskObj,
                WhenIsWasArchived = taskObj.WhenIsWasArchived,
                Name = taskObj.Name,
                Description = taskObj.Description,
                Duration = taskObj.Duration,
                Priority = taskObj.Priority,
                Place = taskObj.Place,
                Address = taskObj.Address

            };
            // No member carries JsonIgnore, so every property listed above goes into the string.
            return JsonConvert.SerializeObject(repeat);
        }
        /// <summary>
        /// Neither argument is checked, so a null in either one throws NullReferenceException.
        /// Apart from the two guarded fields, every field is copied as is, so a null in the
        /// snapshot clears the target field.
        /// </summary>
        public static void CopyToTaskObj(TaskObjRepeat taskRepeat, TaskObj taskObj)
        {
            taskObj.KeyGroup = taskRepeat.KeyGroup;
            taskObj.WhenStart = taskRepeat.WhenStart;
            taskObj.FinishedBy = taskRepeat.FinishedBy;
            taskObj.Comments = taskRepeat.Comments;
            taskObj.WhenFinished = taskRepeat.WhenFinished;
            taskObj.JsonSubTasks = taskRepeat.JsonSubTasks;
            taskObj.WhenIsWasArchived = taskRepeat.WhenIsWasArchived;
            taskObj.Name = taskRepeat.Name;
            taskObj.Description = taskRepeat.Description;
            taskObj.Duration = taskRepeat.Duration;
            taskObj.Priority = taskRepeat.Priority;
            taskObj.Place = taskRepeat.Place;
            taskObj.Address = taskRepeat.Address;
            // A null or empty state or assignee in the snapshot keeps the TaskObj's current value
            // instead of blanking it.
            if (!string.IsNullOrEmpty(taskRepeat.StateTaskObj)) { taskObj.StateTaskObj = taskRepeat.StateTaskObj; }
            if (!string.IsNullOrEmpty(taskRepeat.AssignedTo)) { taskObj.AssignedTo = taskRepeat.AssignedTo; }
        }
        /// <summary>
        /// Example: "a_b_c" splits into three parts and returns "a_b", and "a_b_c_d" also gives
        /// "a_b". "a_b" has only two parts, so it comes back unchanged, as does "a". A null
        /// keyGroup throws on Split.
        /// </summary>
        public static string GetKeyGroupOriginal(string keyGroup)
        {
            string[] aKey = keyGroup.Split('_');
            if (aKey.Length >2)
            {
                return aKey[0]+"_"+ aKey[1];
            } 
            return keyGroup;
        }
    }
}
