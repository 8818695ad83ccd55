// EncryptionHandler.cs: the AES encryption of what UDPHandler sends to a unit.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Dalvavo {
    /// <summary>
    /// Encrypts a frame for a unit that has a password: AES in CBC mode with PKCS7 padding, the
    /// key is the SHA-256 of the password's ASCII bytes (SettingsHandler.encryptionPw), and the
    /// result is the 16 bytes of the fresh IV followed by the cipher text.
    /// </summary>
    public static class EncryptionHandler {

        #region methods

        /// <summary>
        /// encrypts the bytes with the unit's password
        /// </summary>
        /// <param name="plainBytes">input: the frame to encrypt</param>
        /// <returns>the IV followed by the cipher text</returns>
        public static byte[] EncryptStringToBytes_Aes(byte[] plainBytes) {
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create()) {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = sha.ComputeHash(Encoding.ASCII.GetBytes(SettingsHandler.encryptionPw));
                using (ICryptoTransform encryptor = aes.CreateEncryptor()) {
                    byte[] cipher = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, aes.IV.Length);
                    return result;
                }
            }
        }

        #endregion
    }
}
