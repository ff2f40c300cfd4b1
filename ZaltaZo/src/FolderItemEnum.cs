/*
 * Defines six kinds of folder item, each with an integer id 1 to 6 and a label from AppResources,
 * and converts between them. GetOptions lists the labels, GetId turns a chosen label into its id,
 * and GetText turns an id back into its label. Unknown input gives 0 from GetId and string.Empty
 * from GetText.
 */
using ZaltaZo.Resx;

namespace ZaltaZo
{
    public class FolderItemEnum
    {
        /// <summary>
        /// Ids are plain ints, and no item uses 0, so GetId can return 0 to mean no match.
        /// </summary>
        public static int GetFolderItemImageId()
        {
            return 1;
        }
        public static int GetFolderItemTextId()
        {
            return 2;
        }
        public static int GetFolderItemDocumentId()
        {
            return 3;
        }
        public static int GetFolderItemAudioId()
        {
            return 4;
        }
        public static int GetFolderItemLocationId()
        {
            return 5;
        }
        public static int GetFolderItemImageLibraryId()
        {
            return 6;
        }
        public static string GetFolderItemImageText()
        {
            return AppResources.FolderItemImage;
        }
        public static string GetFolderItemTextText()
        {
            return AppResources.FolderItemText;
        }
        public static string GetFolderItemDocumentText()
        {
            return AppResources.FolderItemDocument;
        }
        /// <summary>
        /// The audio, location and image-library labels come from resources named
        /// MessageAttachmentAudio, LocationOption and MessageExploreLibrary rather than FolderItem
        /// ones, and GetId matches against whatever text those resources hold.
        /// </summary>
        public static string GetFolderItemAudioText()
        {
            return AppResources.MessageAttachmentAudio;
        }
        public static string GetFolderItemLocationText()
        {
            return AppResources.LocationOption;
        }
        public static string GetFolderItemImageLibraryText()
        {
            return AppResources.MessageExploreLibrary;
        }

        /// <summary>
        /// The order is image, image library, text, audio, document, location, which is not id
        /// order (image library is id 6), so an array index must go through GetId rather than be
        /// used as an id.
        /// </summary>
        public static string[] GetOptions()
        {
            return new string[] {
                GetFolderItemImageText(),
                GetFolderItemImageLibraryText(),
                GetFolderItemTextText(),
                GetFolderItemAudioText(),
                GetFolderItemDocumentText(),
                GetFolderItemLocationText()
            };
        }

        /// <summary>
        /// Tries each label in the same order as GetOptions, with exact, case-sensitive matching;
        /// if two resources held the same text, the earlier item would win, for example image
        /// before image library.
        /// </summary>
        public static int GetId(string textSate)
        {
            if (textSate == GetFolderItemImageText())
            {
                return GetFolderItemImageId();
            }
            else if (textSate == GetFolderItemImageLibraryText())
            {
                return GetFolderItemImageLibraryId();
            }
            else if (textSate == GetFolderItemTextText())
            {
                return GetFolderItemTextId();
            }
            else if (textSate == GetFolderItemDocumentText())
            {
                return GetFolderItemDocumentId();
            }
            else if (textSate == GetFolderItemAudioText())
            {
                return GetFolderItemAudioId();
            }
            else if (textSate == GetFolderItemLocationText())
            {
                return GetFolderItemLocationId();
            }
            return 0;
        }

        /// <summary>
        /// Returns string.Empty for 0 or any id outside 1 to 6, such as the 0 that GetId gives for
        /// an unknown label.
        /// </summary>
        public static string GetText(int id)
        {
            if (id == GetFolderItemImageId())
            {
                return GetFolderItemImageText();
            }
            else if (id == GetFolderItemImageLibraryId())
            {
                return GetFolderItemImageLibraryText();
            }
            else if (id == GetFolderItemTextId())
            {
                return GetFolderItemTextText();
            }
            else if (id == GetFolderItemDocumentId())
            {
                return GetFolderItemDocumentText();
            }
            else if (id == GetFolderItemAudioId())
            {
                return GetFolderItemAudioText();
            }
            else if (id == GetFolderItemLocationId())
            {
                return GetFolderItemLocationText();
            }

            return string.Empty;
        }
    }
}
