namespace ZaltaZo
{
    /// <summary>
    /// MessagingCenter message names the lists subscribe to.
    /// </summary>
    public static class MessageService
    {
        /// <summary>A group object changed: (idTypeGroup, keyGroup, GroupTypeOperation).</summary>
        public const string SEND_OperationGroupObj = GroupNewViewModel.SEND_OperationGroupObj;
        /// <summary>A message state changed: (keyGroup, keyMessage, state).</summary>
        public const string UpdateStateMessageObj = GroupMessagesViewModel.SEND_UPDATESTATEMSG_KG_KM_S;
        /// <summary>A profile changed: (keyProfile, ProfileTypeOperation).</summary>
        public const string SEND_OperationProfileObjKey = ProfileEditionViewModel.SEND_OperationProfileObjKey;
        /// <summary>A member changed profile: (keyMembers, keyUser, keyUserProfile).</summary>
        public const string SEND_ChangeProfile = ProfileChangeViewModel.SEND_ChangeProfile;
        /// <summary>The members of a group changed: keyGroup.</summary>
        public const string SEND_GroupMemberChangedCount = "SEND_GroupMemberChangedCount";
    }
}
