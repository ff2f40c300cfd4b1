/*
 * Holds TaskObj items under one day label; the base constructor fills the collection from the
 * given sequence.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZaltaZo
{
    public class TaskObjGroup : ObservableCollection<TaskObj>
    {
        public string WhenDay { get; set; }

        public TaskObjGroup(string when, IEnumerable<TaskObj> items) : base(items)
        {
            this.WhenDay = when;
        }
    }
}
