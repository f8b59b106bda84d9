/*
 * Byte-valued EAP codes and method types that the message classes pass to their base constructors.
 */
using System.Security.Cryptography;

namespace eap
{
    public enum Code : byte
    {
        Request = 1,
        Response = 2,
        Success = 3,
        Failure = 4,
    } ;


    public enum EAPType : byte
    {
        Identity = 1,
        SIM = 18,
        KeyExchange = 255,
    }
}
