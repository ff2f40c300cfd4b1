using System.Security.Cryptography;

namespace ZaltaZo
{
    /// <summary>
    /// Makes random passwords that pass UserRegisterAccountViewModel.IsValidPassword.
    /// </summary>
    public static class RandomWordGenerator
    {
        const string LETTERS = "abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ";
        const string DIGITS = "23456789";

        /// <summary>
        /// Word of letters and digits, with at least one of each, of the given length (two or
        /// more).
        /// </summary>
        public static string GenerateRandomWord(int length)
        {
            string chars = LETTERS + DIGITS;
            char[] word = new char[length];
            for (int i = 0; i < length; i++)
            {
                word[i] = chars[RandomNumberGenerator.GetInt32(chars.Length)];
            }
            // One position gets a letter and another a digit, so both are always present.
            int posLetter = RandomNumberGenerator.GetInt32(length);
            int posDigit = (posLetter + 1 + RandomNumberGenerator.GetInt32(length - 1)) % length;
            word[posLetter] = LETTERS[RandomNumberGenerator.GetInt32(LETTERS.Length)];
            word[posDigit] = DIGITS[RandomNumberGenerator.GetInt32(DIGITS.Length)];
            return new string(word);
        }
    }
}
