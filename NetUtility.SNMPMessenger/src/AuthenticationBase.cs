/*
 * Derives USM keys and message authentication codes the way RFC 3414 describes, with subclasses
 * choosing the hash algorithm and calling the protected helpers. A string password becomes ASCII
 * bytes, is repeated to fill 1,048,576 bytes, hashed, and then localized by hashing it around the
 * agent's engine ID. The MAC is an HMAC over the whole message with the key zero-padded to 64
 * bytes, cut to its first 12 bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// 인증 프로토콜 정보를 제공합니다.(HMAC-MD5, HMAC-SHA, NoAuth)
    /// </summary>
    internal abstract class AuthenticationBase
    {
        /// <summary>
        /// GetMessageAuthCode를 합니다.
        /// </summary>
        /// <param name="wholeMsg">메세지 전부입니다.</param>
        /// <param name="authKey">인증키입니다</param>
        public abstract byte[] GetMessageAuthCode(byte[] wholeMsg, byte[] authKey);

        /// <summary>
        /// 로컬 키를 생성합니다.
        /// </summary>
        /// <param name="passwordBytes">비밀번호 Byte 형식입니다.</param>
        /// <param name="engineID">agent의 EngineID입니다.</param>
        internal abstract byte[] GetLocalKey(byte[] passwordBytes, byte[] engineID);

        /// <summary>
        /// Routes through GetStringBytes, which subclasses may override, and then through the
        /// subclass's byte-array overload with its own hash.
        /// </summary>
        public byte[] GetLocalKey(string password, byte[] engineID)
        {
            byte[] pwBytes = GetStringBytes(password);
            return GetLocalKey(pwBytes, engineID);
        }

        public virtual byte[] GetStringBytes(string str)
        {
            // Encoding.ASCII turns every character outside ASCII into a '?' byte.
            return Encoding.ASCII.GetBytes(str);
        }

        protected byte[] GetLocalKey(HashAlgorithm hash, byte[] passwordBytes, byte[] engineID) //RFC 3414 를 참조 바랍니다.
        {
            int dataTotalCounter = 0; // 8.2.1 부터 8.2.3.1.
            int dataCounter = 0;
            // The 1,048,576-byte buffer is filled in 64-byte blocks, and since it is an exact
            // multiple of 64 the last copy ends right at its end.
            byte[] data = new byte[1048576]; // => 8.2.2.1 , 8.2.3.2 => 1,048,576 byte
            byte[] buf = new byte[64];

            while (dataTotalCounter < 1048576)
            {
                for (int i = 0; i < 64; i++)
                {
                    // The modulo wraps the password round and round: "abc" fills the buffer as
                    // abcabc... An empty password makes this a division by zero, which throws.
                    buf[i] = passwordBytes[dataCounter++ % (passwordBytes.Length)];
                }
                Array.Copy(buf, 0, data, dataTotalCounter, 64);
                dataTotalCounter += 64;
            }

            byte[] arHashedData = hash.ComputeHash(data);        // 8.2.2.2 , 8.2.3.3

            List<byte> lsData = new List<byte>();
            lsData.AddRange(arHashedData);
            // Builds Ku, engineID, Ku in that order and hashes it once more, so the same password
            // gives a different key for each engine ID.
            lsData.AddRange(engineID);                          // 8.2.2.3  , 8.2.3.4
            lsData.AddRange(arHashedData);

            return hash.ComputeHash(lsData.ToArray());         // 8.2.2.4 , 8.2.3.5
        }


        protected byte[] GetMessageAuthCode(HashAlgorithm hash, byte[] wholeMsg, byte[] authKey) //RFC 3414 을 참조 바랍니다.
        {
            // Keys shorter than 64 bytes are zero-padded; the XOR loop below reads only the first
            // 64 bytes, so any bytes after that are ignored.
            List<byte> lsAuthKey = new List<byte>(authKey);
            while (lsAuthKey.Count < 64)
            {
                lsAuthKey.Add(0x00);
            }

            List<byte> lsIpad = new List<byte>(64);
            List<byte> lsOpad = new List<byte>(64);


            for (int i = 0; i < 64; i++)
            {
                // 0x36 and 0x5c are the standard HMAC inner and outer pad bytes.
                byte ipad = (byte)(lsAuthKey[i] ^ 0x36);
                lsIpad.Add(ipad);
                byte opad = (byte)(lsAuthKey[i] ^ 0x5c);
                lsOpad.Add(opad);
            }

            List<byte> ipadPlusWholeMsg = new List<byte>(lsIpad);
            ipadPlusWholeMsg.AddRange(wholeMsg);
            byte[] arHashedIpad = hash.ComputeHash(ipadPlusWholeMsg.ToArray());

            List<byte> opadPlusArHashedIpad = new List<byte>(lsOpad);
            opadPlusArHashedIpad.AddRange(arHashedIpad);

            // Keeps only the first 12 bytes of the outer digest; with MD5's 16-byte digest the
            // last 4 are dropped.
            return hash.ComputeHash(opadPlusArHashedIpad.ToArray()).Take(12).ToArray();
        }
    }
}
