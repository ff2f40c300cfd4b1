/*
 * Pairs an annexed group's key with its JSON text; both are empty by default.
 */
namespace ZaltaZo.Common
{
    public class GroupAnnexed
    {
        public string KeyGroupAnnexed { get; set; } = string.Empty;
        public string JsonGroup { get; set; } = string.Empty;
        public GroupAnnexed()
        {
            // Nothing
        }
    }
}
