namespace ZaltaZo
{
    /// <summary>
    /// IdTypeGroup values, as numbers, of the objects a contact is picked for.
    /// </summary>
    public enum GroupTypeEnum
    {
        Task = 3,
        Contact = 5
    }
}
