/*
 * Maps a small integer to a Xamarin.Forms.Color fetched by key through
 * ResourceHelper.FindResource. There are two separate tables: one keyed "Color1" to "Color21" and
 * one keyed "Color1m" to "Color8m". Neither method keeps state or caches anything, so each call
 * does a fresh lookup by key. A number outside a table's range falls back to that table's first
 * key, so every input resolves to some key.
 */
namespace ZaltaZo
{ 
    public class ColorEnum
    { 
        /// <summary>
        /// Returns the color stored under "Color" followed by num, for num 1 to 21; for example,
        /// num 7 looks up "Color7". Each key is spelled out per case rather than built from num, so
        /// adding a color means adding both a case here and a resource with that key.
        /// </summary>
        public static Xamarin.Forms.Color GetColorTopic(int num)
        {
            switch (num)
            {
                case 1:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color1");
                case 2:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color2");
                case 3:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color3");
                case 4:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color4");
                case 5:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color5");
                case 6:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color6");
                case 7:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color7");
                case 8:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color8");
                case 9:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color9");
                case 10:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color10");
                case 11:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color11");
                case 12:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color12");
                case 13:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color13");
                case 14:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color14");
                case 15:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color15");
                case 16:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color16");
                case 17:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color17");
                case 18:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color18");
                case 19:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color19");
                case 20:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color20");
                case 21:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color21");
                // Zero, negative values and anything above 21 reuse the "Color1" key; for example,
                // num 22 or -3 returns the same color as num 1.
                default:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color1");
            }
        }
        /// <summary>
        /// A second table with its own keys and only 8 entries; num 3 looks up "Color3m". It shares
        /// no keys with GetColorTopic, so the same num reads a different resource in each method.
        /// </summary>
        public static Xamarin.Forms.Color GetColorMessage(int num)
        {
            switch (num)
            {
                case 1:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color1m");
                case 2:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color2m");
                case 3:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color3m");
                case 4:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color4m");
                case 5:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color5m");
                case 6:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color6m");
                case 7:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color7m");
                case 8:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color8m");
                // Values outside 1 to 8 fall back to "Color1m", including 9, which GetColorTopic
                // would still map to "Color9".
                default:
                    return ResourceHelper.FindResource<Xamarin.Forms.Color>("Color1m");
            }
        }
    }
}
