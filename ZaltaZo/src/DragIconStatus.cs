namespace ZaltaZo
{
    /// <summary>
    /// Values of FolderItem.OptionDragged: normal, dragged, and drop target.
    /// </summary>
    public enum DragIconStatus
    {
        Inicial = 1,
        Answer = 2,
        ReadyToProgress = 3
    }
}
