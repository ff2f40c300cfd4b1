/*
 * Plain holder of a help entry's key, title, description and image name.
 */
namespace ZaltaZo
{
    public class HelpPelican
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
    }
}
