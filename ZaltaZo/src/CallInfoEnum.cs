namespace ZaltaZo
{
    /// <summary>
    /// Error numbers shown to the user by the contact pages.
    /// </summary>
    public enum CallInfoEnum
    {
        ContactAddSearch = 120,
        ContactAddAdd = 121,
        ContactAddAddR = 122,
        LoadContactsSelect = 123,
        ContactsAddMembers = 124,
        LoadContacts = 125,
        OperationProfi = 126
    }
}
