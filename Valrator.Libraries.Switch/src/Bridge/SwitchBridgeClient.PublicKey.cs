using System;
using System.IO;
using System.Security.Cryptography;

namespace Valrator.Libraries.Switch.Bridge
{
    public partial class SwitchBridgeClient
    {
        /// <summary>
        /// Takes the RSA public key the switch advertises over LLDP, DER encoded either as a
        /// SubjectPublicKeyInfo or as a bare PKCS#1 RSAPublicKey. Commands are encrypted for it
        /// from then on, under a new AES key.
        /// </summary>
        private void SetTargetPublicKey(byte[] key)
        {
            if (key == null || key.Length == 0)
            {
                throw new InvalidOperationException("The switch advertised no encryption key.");
            }

            var reader = new BinaryReader(new MemoryStream(key));
            ReadDerHeader(reader, 0x30);
            if (key[reader.BaseStream.Position] == 0x30)
            {
                // SubjectPublicKeyInfo: skip the algorithm, the key is the bit string after it.
                int algorithmLength = ReadDerHeader(reader, 0x30);
                reader.ReadBytes(algorithmLength);
                ReadDerHeader(reader, 0x03);
                reader.ReadByte(); // unused bits
                ReadDerHeader(reader, 0x30);
            }

            targetPublicKey = new RSAParameters
            {
                Modulus = ReadDerInteger(reader),
                Exponent = ReadDerInteger(reader)
            };
            targetAesKey = null;
        }

        private static int ReadDerHeader(BinaryReader reader, byte expectedTag)
        {
            if (reader.ReadByte() != expectedTag)
            {
                throw new InvalidOperationException("The switch encryption key is not a DER encoded RSA key.");
            }

            int length = reader.ReadByte();
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7f;
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | reader.ReadByte();
                }
            }
            return length;
        }

        private static byte[] ReadDerInteger(BinaryReader reader)
        {
            byte[] value = reader.ReadBytes(ReadDerHeader(reader, 0x02));
            int leadingZeros = 0;
            while (leadingZeros < value.Length - 1 && value[leadingZeros] == 0)
            {
                leadingZeros++;
            }
            byte[] trimmed = new byte[value.Length - leadingZeros];
            Array.Copy(value, leadingZeros, trimmed, 0, trimmed.Length);
            return trimmed;
        }
    }
}
