/*
 * Encrypts and decrypts text with an RC4-style keystream over a 255-entry state. Setting Key
 * builds the state. Encrypt turns InClearText into CipherText, and Decrypt runs the same XOR on
 * CipherText and leaves the result in InClearText. Each call starts from a copy of the key state,
 * so the same key reverses its own output. Failures come back as false.
 */
using System;
using System.Text;

namespace App.Archive.Security
{
    /// <summary>
    /// Simple stream cipher that encrypts and decrypts text with a key.
    /// </summary>
    public class StreamCipher
    {
        private string key = "";
        private string asciiKey = "";
        protected byte[] state = new byte[StateSize];
        private string clearText = "";
        private string cipherText = "";

        public StreamCipher()
        {
        }

        public bool Encrypt()
        {
            bool success = true;
            try
            {
                long i = 0;
                long j = 0;
                // Characters outside code page 1252 are replaced or approximated here and do not
                // come back from Decrypt.
                Encoding encoding = Encoding.GetEncoding(1252);
                byte[] input = encoding.GetBytes(clearText);
                byte[] output = new byte[input.Length];
                byte[] box = new byte[StateSize];
                // Working on a copy leaves the key state untouched, so every call restarts the
                // same keystream.
                state.CopyTo(box, 0);
                for (long position = 0; position < input.Length; position++)
                {
                    // For the first byte, i becomes 1 and j becomes box[1], the two entries swap,
                    // and the key byte is box[(box[1] + box[j]) % 255].
                    i = (i + 1) % StateSize;
                    j = (j + box[i]) % StateSize;
                    byte temp = box[i];
                    box[i] = box[j];
                    box[j] = temp;
                    byte keyByte = box[(box[i] + box[j]) % StateSize];
                    output[position] = (byte)(input[position] ^ keyByte);
                }
                char[] chars = new char[encoding.GetCharCount(output, 0, output.Length)];
                encoding.GetChars(output, 0, output.Length, chars, 0);
                cipherText = new string(chars);
            }
            catch
            {
                success = false;
            }
            return success;
        }

        public bool Decrypt()
        {
            bool success = true;
            try
            {
                clearText = cipherText;
                cipherText = "";
                // The assignment is the test; if Encrypt fails, InClearText already holds the old
                // cipher text and CipherText is empty.
                if (success = Encrypt())
                    clearText = cipherText;
            }
            catch
            {
                success = false;
            }
            return success;
        }

        public string Key
        {
            get { return key; }
            set
            {
                // The state is rebuilt only when the key changes; Encrypt never alters it.
                if (key != value)
                {
                    key = value;
                    long j = 0;
                    Encoding ascii = Encoding.ASCII;
                    Encoding unicode = Encoding.Unicode;
                    byte[] asciiBytes = Encoding.Convert(unicode, ascii, unicode.GetBytes(key));
                    char[] asciiChars = new char[ascii.GetCharCount(asciiBytes, 0, asciiBytes.Length)];
                    ascii.GetChars(asciiBytes, 0, asciiBytes.Length, asciiChars, 0);
                    asciiKey = new string(asciiChars);
                    long keyLength = key.Length;
                    for (long i = 0; i < StateSize; i++)
                        state[i] = (byte)i;
                    for (long i = 0; i < StateSize; i++)
                    {
                        // Key characters repeat cyclically; with key "ab" at i = 0, j becomes (0 +
                        // 0 + 97) % 255 = 97, so entries 0 and 97 swap.
                        j = (j + state[i] + asciiChars[i % keyLength]) % StateSize;
                        byte temp = state[i];
                        state[i] = state[j];
                        state[j] = temp;
                    }
                }
            }
        }

        public string InClearText
        {
            get { return clearText; }
            set
            {
                if (clearText != value)
                    clearText = value;
            }
        }

        public string CipherText
        {
            get { return cipherText; }
            set
            {
                if (cipherText != value)
                    cipherText = value;
            }
        }

        /// <summary>
        /// Each object sizes its state array from this value when it is built, and the key and
        /// keystream loops index up to it.
        /// </summary>
        public static long StateSize = 255L;
    }
}
