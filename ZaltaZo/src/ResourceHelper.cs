/*
 * Looks a key up in the current application's resources and returns it as T, unwrapping an
 * OnPlatform<T> to this platform's value. A missing application, a missing key or a value of
 * another type yields default(T).
 */
using Xamarin.Forms;

namespace ZaltaZo
{
    public static class ResourceHelper
    {
        public static T FindResource<T>(string resourceKey)
        {
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(resourceKey, out var resource))
            {
                if (resource is T)
                {
                    return (T)resource;
                }
                else if (resource is OnPlatform<T>)
                {
                    return (T)(OnPlatform<T>)resource;
                }
            }

            return default(T);
        }
    }
}
