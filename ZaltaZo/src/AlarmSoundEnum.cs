/*
 * Maps between three localized sound choices, the channel ids "1000", "1001" and "1002", and
 * per-platform sound file names. GetOptions supplies the choice texts. GetAlertSound turns a
 * chosen text into a channel id and a file name, and GetText and GetAlertSoundTextSettings turn a
 * stored channel id back into its text. Matching is done on localized strings, so the text passed
 * to GetAlertSound must come from the current culture's resources.
 */
using ZaltaZo.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class AlarmSoundEnum
    {
        public static string GetSoundLongText()
        {
            return AppResources.SettingSound1;
        }

        public static string GetSoundShortText()
        {
            return AppResources.SettingSound2;
        }

        public static string GetWithoutSoundText()
        {
            return AppResources.SettingSound3;
        }

        public static string[] GetOptions()
        {
            return new string[] { GetSoundLongText(), GetSoundShortText(), GetWithoutSoundText() };
        }

        /// <summary>
        /// Any id other than the three known ones, including null, falls back to the without-sound
        /// text, the same result as "1002".
        /// </summary>
        public static string GetText(string channelId)
        {
            if (channelId == "1000")
            {
                return GetSoundLongText();
            }

            if (channelId == "1001")
            {
                return GetSoundShortText();
            }

            if (channelId == "1002")
            {
                return GetWithoutSoundText();
            }

            return GetWithoutSoundText();
        }

        /// <summary>
        /// Android gets the file name without an extension and other platforms get the .mp3 file.
        /// On Android below major version 8, the short choice returns channel "1000" with an empty
        /// file name. Text that matches neither of the first two choices yields ("1002", empty).
        /// </summary>
        public static (string channelId, string fileSettings) GetAlertSound(string textOption)
        {
            if (textOption == GetSoundLongText())
            {
                if (Device.RuntimePlatform == "Android")
                {
                    return ("1000", "instrumental");
                }
                else
                {
                    return ("1000", "instrumental.mp3");
                }
            }
            else if (textOption == GetSoundShortText())
            {
                if (Device.RuntimePlatform == "Android")
                {
                    if (DeviceInfo.Version.Major >= 8)
                    {
                        return ("1001", "good_things_happen");
                    }
                    else
                    {
                        return ("1000", string.Empty);
                    }
                }
                else
                {
                    return ("1001", "good_things_happen.mp3");
                }
            }
            else
            {
                return ("1002", string.Empty);
            }
        }

        public static string GetAlertSoundTextSettings(string channelId)
        {
            if (channelId == "1000")
            {
                return GetSoundLongText();
            }
            else if (channelId == "1001")
            {
                return GetSoundShortText();
            }
            else
            {
                return GetWithoutSoundText();
            }
        }

        /// <summary>
        /// Plays nothing for "1002" or for any unknown id.
        /// </summary>
        public static void CheckedSound(string channelId)
        {
            if (channelId == "1000")
            {
                MediaService.PlaySound(1);
            }
            else if (channelId == "1001")
            {
                MediaService.PlaySound(2);
            }
        }
    }
}
