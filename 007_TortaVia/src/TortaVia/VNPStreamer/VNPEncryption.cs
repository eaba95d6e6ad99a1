/*
 * Turns a user name or password into the fixed 21-byte field used in the login body. Each method
 * XOR-folds its key into a one-byte running value. It then XORs every byte of the zero-padded
 * UTF-8 text with that value and advances the value by a left shift, an inverted carry and a table
 * byte. The two methods differ only in the key and in walking ENC_TABLE forward or backward.
 */
using System;

using System.Runtime.CompilerServices;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
         public class VNPEncryption
        {
            private static readonly int LEN_MAC = 6;
            private static readonly int LEN_STRING = 21;
             
            // key placeholders
            private static readonly byte[] ID_KEY = new byte[10];
            private static readonly byte[] PW_KEY = new byte[13];

            // table placeholder
            private static readonly byte[] ENC_TABLE = new byte[64];

            /// <summary>
            /// Synchronized on a static method locks on the VNPEncryption type, so concurrent
            /// callers of either method run one at a time.
            /// </summary>
            [MethodImpl(MethodImplOptions.Synchronized)]  
            public static byte[] EncryptUsername(string username)
            {
                byte CheckSum = 0;
                byte temp = 0;
                int index;

                for (index = 0; index < ID_KEY.Length; index++)
                {
                    CheckSum = (byte)(CheckSum ^ ID_KEY[index]);
                }
                for (index = 0; index < LEN_MAC; index++)
                {
                    CheckSum = (byte)(CheckSum);
                }

                byte[] tempUsername = System.Text.Encoding.UTF8.GetBytes(username);
                byte[] encrypt = new byte[LEN_STRING];

                // Text shorter than 21 UTF-8 bytes is padded with zeros before encoding. Longer
                // text makes BlockCopy throw ArgumentException.
                System.Buffer.BlockCopy(tempUsername, 0, encrypt, 0, tempUsername.Length);

                for (int i = 0; i < LEN_STRING; i++)
                {
                    encrypt[i] = (byte)(encrypt[i] ^ CheckSum);

                    temp = (byte)(CheckSum & 0x80);
                    if (temp == 0x00)
                        temp = 0x01;
                    else
                        temp = 0x00;

                    // Addition binds tighter than ^, so the step is ((CheckSum << 1) + temp) ^
                    // table byte, cut to 8 bits. The dropped top bit returns inverted. Example:
                    // 0x81 shifts to 0x102 with temp 0 and is kept as 0x02 before the table XOR.
                    CheckSum = (byte)((CheckSum << 1) + temp ^ ENC_TABLE[i]);
                }
                 
                return encrypt;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            public static byte[] EncryptPassword(string password)
            {
                byte CheckSum = 0;
                byte temp = 0;
                int index;

                for (index = 0; index < PW_KEY.Length; index++)
                {
                    CheckSum = (byte)(CheckSum ^ PW_KEY[index]);
                }
                for (index = 0; index < LEN_MAC; index++)
                {
                    CheckSum = (byte)(CheckSum);
                }

                byte[] tempPassword = System.Text.Encoding.UTF8.GetBytes(password);
                byte[] encrypt = new byte[LEN_STRING];

                System.Buffer.BlockCopy(tempPassword, 0, encrypt, 0, tempPassword.Length);

                for (int i = 0; i < LEN_STRING; i++)
                {
                    encrypt[i] = (byte)(encrypt[i] ^ CheckSum);

                    temp = (byte)(CheckSum & 0x80);
                    if (temp == 0x00)
                        temp = 0x01;
                    else
                        temp = 0x00;

                    // Reads the table from its end: i = 0..20 picks indexes 63 down to 43.
                    CheckSum = (byte)((CheckSum << 1) + temp ^ ENC_TABLE[(63 - i) % 64]);
                }

                return encrypt;
            }

    }
}
