namespace ZaltaZo
{
    /// <summary>
    /// Values of StateControl.SizeEnum.
    /// </summary>
    public enum SizeEnumContainer
    {
        Small = 1,
        Medium = 2,
        Big = 3
    }
}
