namespace ZaltaZo
{
    /// <summary>
    /// Row of a list that shows its selection colour: "1" and "2" alternate, "3" is tapped.
    /// </summary>
    public interface ISelected
    {
        /// <summary>Colour state shown now.</summary>
        string IsSelected { get; set; }
        /// <summary>Colour state the row goes back to after a tap.</summary>
        string IsSelectedItem { get; set; }
    }
}
