/*
 * Holds one entry of an acceptance request: a user key, an integer operation code, an accepted
 * flag, and two string values that default to empty.
 */
namespace ZaltaZo.Common
{
    public class GroupAcceptanceItem
    {
        public string KeyUser { get; set; } = string.Empty;
        public int Operation { get; set; }
        public bool Accepted { get; set; }
        public string JsonOperation { get; set; } = string.Empty;
        public string KeyUserProfileAfter { get; set; } = string.Empty;
        public GroupAcceptanceItem()
        {
            // Nothing
        }
    }
}
