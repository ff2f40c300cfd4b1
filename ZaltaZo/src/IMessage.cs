namespace ZaltaZo
{
    /// <summary>
    /// Chat item whose template is chosen by its message type.
    /// </summary>
    public interface IMessage
    {
        /// <summary>Type that selects the template.</summary>
        TypeMessageEnum IdTypeMessage { get; }
    }
}
