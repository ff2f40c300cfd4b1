/*
 * Defines four size levels with string ids "1" to "4" and localized labels. It converts between
 * labels and ids, and turns an id into a numeric size. GetOptions lists the labels in id order, so
 * index + 1 is the id. GetId and GetText test each level in turn and return an empty string when
 * nothing matches. GetSize never fails: an unknown id gets the same value as Normal.
 */
using ZaltaZo.Resx;

namespace ZaltaZo
{
    public class SizeEnum
    {
        
        public static string GetSizeSmallId()
        {
            return "1";
        }
        
        public static string GetSizeNormalId()
        {
            return "2";
        }
        
        public static string GetSizeBigId()
        {
            return "3";
        }
        public static string GetSizeVeryBigId()
        {
            return "4";
        }
       
        public static string GetSizeSmallText()
        {
            return Resx.AppResources.SizeSmall;
        }
        
        public static string GetSizeNormalText()
        {
            return Resx.AppResources.SizeNormal;
        }
        
        public static string GetSizeBigText()
        {
            return Resx.AppResources.SizeBig;
        }
        
        public static string GetSizeVeryBigText()
        {
            return Resx.AppResources.SizeVeryBig;
        }
        
        /// <summary>
        /// Example: the user picks GetOptions()[2], the Big label. GetId gives "3", and
        /// GetSize("3") gives 22.
        /// </summary>
        public static string[] GetOptions()
        {
            return new[] {GetSizeSmallText(), GetSizeNormalText(), GetSizeBigText(), GetSizeVeryBigText()};
        }

        /// <summary>
        /// Matching compares against the labels as the resources return them at call time, with
        /// exact string equality.
        /// </summary>
        public static string GetId(string textSate)
        {
            if (textSate == GetSizeSmallText())
            {
                return GetSizeSmallId();
            }

            if (textSate == GetSizeNormalText())
            {
                return GetSizeNormalId();
            }

            if (textSate == GetSizeBigText())
            {
                return GetSizeBigId();
            }
            
            if (textSate == GetSizeVeryBigText())
            {
                return GetSizeVeryBigId();
            }

            // An empty string means the label matched none of the four sizes.
            return string.Empty;
        }

        public static string GetText(string id)
        {
            if (id == GetSizeSmallId())
            {
                return GetSizeSmallText();
            }

            if (id == GetSizeNormalId())
            {
                return GetSizeNormalText();
            }

            if (id == GetSizeBigId())
            {
                return GetSizeBigText();
            }
            
            if (id == GetSizeVeryBigId())
            {
                return GetSizeVeryBigText();
            }

            // An id outside "1" to "4" gives an empty string, not a default label, even though
            // GetSize below does fall back.
            return string.Empty;
        }
        /// <summary>
        /// The steps are 16, 18, 22 and 24, so Small to Normal adds 2, Normal to Big adds 4, and
        /// Big to VeryBig adds 2.
        /// </summary>
        public static double GetSize(string id)
        {
            if (id == GetSizeSmallId())
            {
                return 16;
            }
            
            if (id == GetSizeNormalId())
            {
                return 18;
            }
            
            if (id == GetSizeBigId())
            {
                return 22;
            }
            
            if (id == GetSizeVeryBigId())
            {
                return 24;
            }
            
            // Any other id, including an empty string from a failed GetId, gives 18, the same as
            // Normal. A caller therefore always gets a usable size.
            return 18;
            
        }
        
        
        
        
    }
}
