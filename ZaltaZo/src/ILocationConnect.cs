using System.Threading.Tasks;

namespace ZaltaZo
{
    /// <summary>
    /// Receiver of the location picked on the map.
    /// </summary>
    public interface ILocationConnect
    {
        /// <summary>Stores the picked location for the object with the given key.</summary>
        Task SaveLocation(LocationPelican locationPelican, string keyChanged);
    }
}
