/*
 * Encrypts and decrypts data with Rijndael using a 128-bit key and an IV that are both derived
 * from a password. The string methods turn text into UTF-8 bytes and call the byte methods with
 * ISO10126 padding. The encrypted result is wrapped in Base64, and DecryptData(string, string)
 * reverses those steps. The byte encryptor adds one marker byte in front of the data. The byte
 * decryptor drops that marker but leaves one trailing zero byte, which the string decryptor then
 * removes. PasswordSegura does not depend on the other methods.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZaltaZo.Common
{
    public class ActiveCrypt
    {
        public static string EncryptData(string texto, string password)
        {
            if (texto == null) throw new ArgumentNullException("texto");
            if (password == null) throw new ArgumentNullException("password");
            // The UTF-8 bytes go through the byte overload with ISO10126 padding, and the
            // ciphertext comes back as Base64. Decryption has to use the same padding mode.
            string resultado = System.Convert.ToBase64String(ActiveCrypt.EncryptData(Encoding.UTF8.GetBytes(texto), password, PaddingMode.ISO10126));
            return resultado;
        }

        public static string DecryptData(string textoEncriptado, string password)
        {
            if (textoEncriptado == null) throw new ArgumentNullException("textoEncriptado");
            if (password == null) throw new ArgumentNullException("password");
            string resultado;
            // FromBase64String throws a FormatException when the text is not valid Base64.
            byte[] decryptedData = ActiveCrypt.DecryptData(System.Convert.FromBase64String(textoEncriptado), password, PaddingMode.ISO10126);
            resultado = Encoding.UTF8.GetString(decryptedData);
            // The byte overload returns one zero byte after the real plaintext, which decodes to a
            // trailing '\0' that this step removes. For example, "hi" is encrypted as the three
            // bytes 'A','h','i', decrypts to h, i, 0, and comes out as "hi".
            if (resultado.Length > 0)
            {
                return resultado.Substring(0, resultado.Length - 1);
            }
            return resultado;
        }

        public static byte[] EncryptData(byte[] data, string password, PaddingMode paddingMode)
        {
            // The buffer is one byte longer than the input so that the marker byte can sit at
            // index 0, ahead of the payload.
            byte[] arrayData = new byte[data.Length + 1];
            if (data == null) throw new ArgumentNullException("data");
            if (password == null) throw new ArgumentNullException("password");

            data.CopyTo(arrayData, 1);
            // This is the marker byte. DecryptData skips index 0 without checking what value it
            // holds.
            arrayData[0] = 65;
            // Only the local reference is cleared here; the caller's array is not changed.
            data = null;

            // The key and IV come from the password and the same fixed salt, so a given password
            // always produces the same key and IV. DecryptData derives them in exactly the same
            // way.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, Encoding.UTF8.GetBytes("Salt"));
            RijndaelManaged myRijndael = new RijndaelManaged();
            myRijndael.Padding = paddingMode;
            // The first 16 derived bytes become the key and the next 16 become the IV. DecryptData
            // must call GetBytes in the same order to get matching values.
            ICryptoTransform encryptor = myRijndael.CreateEncryptor(pdb.GetBytes(16), pdb.GetBytes(16));

            using (MemoryStream msEncrypt = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    csEncrypt.Write(arrayData, 0, arrayData.Length);
                    // Flushing writes the final padded block into the memory stream, so ToArray
                    // returns the complete ciphertext.
                    csEncrypt.FlushFinalBlock();
                    return msEncrypt.ToArray();
                }
            }
        }

        public static byte[] DecryptData(byte[] data, string password, PaddingMode paddingMode)
        {
            byte[] array;
            // An empty array is rejected with the same exception as null.
            if (data == null || data.Length == 0) throw new ArgumentNullException("data");
            if (password == null) throw new ArgumentNullException("password");
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, Encoding.UTF8.GetBytes("Salt"));
            RijndaelManaged myRijndael = new RijndaelManaged();
            myRijndael.Padding = paddingMode;
            ICryptoTransform decryptor = myRijndael.CreateDecryptor(pdb.GetBytes(16), pdb.GetBytes(16));
            using (MemoryStream msDecrypt = new MemoryStream(data))
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    // The plaintext is never longer than the ciphertext, so a buffer the size of
                    // the ciphertext can hold all of it.
                    byte[] fromEncrypt = new byte[data.Length];
                    // The loop keeps reading until the stream returns 0, adding up the decrypted
                    // length in read. Once the buffer is full, the requested count drops to 0 and
                    // the loop ends.
                    int read = 0, count;
                    while ((count = csDecrypt.Read(fromEncrypt, read, fromEncrypt.Length - read)) > 0) read += count;
                    // With padding, the ciphertext is longer than the plaintext, so this is the
                    // usual branch. The result array has read bytes, but only read-1 are copied,
                    // starting at index 1. This skips the marker and leaves a zero in the last
                    // slot. For example, 16 bytes of ciphertext that decrypt to 3 bytes give [b1,
                    // b2, 0].
                    if (read < fromEncrypt.Length)
                    {
                        byte[] clearBytes = new byte[read];
                        Buffer.BlockCopy(fromEncrypt, 1, clearBytes, 0, read - 1);
                        return clearBytes;
                    }
                    // This branch runs when the plaintext fills the whole buffer, as with padding
                    // that adds no bytes. The marker is dropped here too, but no extra zero byte
                    // is left.
                    array = new byte[data.Length - 1];
                    Buffer.BlockCopy(fromEncrypt, 1, array, 0, data.Length - 1);
                }
            }
            return array;
        }

        public static string PasswordSegura()
        {
            // The method generates a random Rijndael key and returns its bytes decoded as UTF-8
            // text.
            RijndaelManaged myRijndael = new RijndaelManaged();
            myRijndael.GenerateKey();
            string resultado = Encoding.UTF8.GetString(myRijndael.Key);
            // Clear releases the algorithm object's resources once the key bytes have been read.
            myRijndael.Clear();
            return resultado;
        }
    }
}
