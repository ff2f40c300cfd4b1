namespace ZaltaZo.Common
{
    /// <summary>
    /// Image of the server library; Source is the address to download it from.
    /// </summary>
    public class ImagePelican
    {
        public string FileName { get; set; } = string.Empty;
        public string Source { get; set; } = string.Empty;
        public string Theme { get; set; } = string.Empty;
    }
}
