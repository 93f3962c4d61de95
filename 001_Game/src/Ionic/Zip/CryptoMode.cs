/*
 * Direction of a crypto operation: encrypt or decrypt.
 */
namespace Ionic.Zip
{
    internal enum CryptoMode
    {
        Encrypt,
        Decrypt
    }
}
