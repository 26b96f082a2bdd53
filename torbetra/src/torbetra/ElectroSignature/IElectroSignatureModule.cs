/*
 * Declares a two-method contract that takes byte arrays and returns byte arrays.
 */
using System.Security.Cryptography.X509Certificates;

namespace torbetra.ElectroSignature
{
    public interface IElectroSignatureModule
    {
        byte[] Sign(byte[] body);
        byte[] AddSign(byte[] src, byte[] msg);
    }
}
