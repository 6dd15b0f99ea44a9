/*
 * Encrypts and decrypts strings, and wraps streams to encrypt or decrypt data.
 */
using System.IO;

namespace Octopus.Upgraders;

public interface IUpgradeScriptEncryption
{
    string Encrypt(string plaintext);
    string Decrypt(string ciphertext);
    Stream CreateEncryptingStream(Stream output);
    Stream CreateDecryptingStream(Stream input);
}
