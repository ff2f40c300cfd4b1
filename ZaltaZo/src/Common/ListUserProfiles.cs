using System.Collections.Generic;

namespace ZaltaZo.Common
{
    /// <summary>
    /// Reply with profiles; MessageError is empty on success.
    /// </summary>
    public class ListUserProfiles
    {
        public string MessageError { get; set; } = string.Empty;
        public List<UserProfile> Users { get; set; }
    }
}
