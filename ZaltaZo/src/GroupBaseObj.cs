namespace ZaltaZo
{
    /// <summary>
    /// IdTypeGroup of each kind of group object.
    /// </summary>
    public static class GroupBaseObj
    {
        /// <summary>Group.</summary>
        public const string TYPEGROUP_NORMALGROUP = TypeGroupViewModel.TYPE_GROUP;
        /// <summary>Meeting.</summary>
        public const string TYPEGROUP_MEETING = TypeGroupViewModel.TYPE_MEETING;
        /// <summary>Task.</summary>
        public const string TYPEGROUP_TASK = TypeGroupViewModel.TYPE_TASK;
        /// <summary>Folder.</summary>
        public const string TYPEGROUP_FOLDER = TypeGroupViewModel.TYPE_FOLDER;
        /// <summary>Dialog with a contact.</summary>
        public const string TYPEGROUP_CONTACT = TypeGroupViewModel.TYPE_GROUP_DIALOG2;
    }
}
