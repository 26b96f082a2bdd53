/*
 * Declares the crypt32.dll structures, output callback and functions used to encode a PKCS #7
 * enveloped message in streaming mode. A caller first opens the message with CryptMsgOpenToEncode.
 * It passes CMSG_ENVELOPED_ENCODE_INFO, which holds the content cipher and pointers to the
 * recipients' CERT_INFO, and CMSG_STREAM_INFO, which holds the output callback. The caller then
 * feeds the content through CryptMsgUpdate and frees the handle with CryptMsgClose. The sequential
 * layouts follow the native structures field for field, so fields must not be reordered or
 * retyped.
 */
using System;
using System.Runtime.InteropServices;

namespace CryptoStream
{
    /// <summary>
    /// Объявления CryptoAPI (crypt32.dll) для потокового шифрования StreamCipher.
    /// </summary>
    public static class Win32
    {
        public const int X509_ASN_ENCODING = 0x00000001;
        public const int PKCS_7_ASN_ENCODING = 0x00010000;
        /// <summary>
        /// Both encodings together, 0x00010001, the usual dwMsgEncodingType value for
        /// CryptMsgOpenToEncode.
        /// </summary>
        public const int MY_ENCODING_TYPE = PKCS_7_ASN_ENCODING | X509_ASN_ENCODING;
        /// <summary>
        /// Value for dwMsgType; with it, pvMsgEncodeInfo must be a CMSG_ENVELOPED_ENCODE_INFO.
        /// </summary>
        public const int CMSG_ENVELOPED = 3;

        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPTOAPI_BLOB
        {
            public int cbData;
            public IntPtr pbData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPT_ALGORITHM_IDENTIFIER
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string pszObjId;
            public CRYPTOAPI_BLOB Parameters;
        }

        /// <summary>CRYPT_ALGORITHM_IDENTIFIER as CERT_INFO holds it: the OID stays a pointer, copied as it is.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPT_ALGORITHM_IDENTIFIER_PTR
        {
            public IntPtr pszObjId;
            public CRYPTOAPI_BLOB Parameters;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPT_BIT_BLOB
        {
            public int cbData;
            public IntPtr pbData;
            /// <summary>
            /// Number of unused bits in the last byte of pbData, 0 when every byte is whole.
            /// </summary>
            public int cUnusedBits;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CERT_PUBLIC_KEY_INFO
        {
            public CRYPT_ALGORITHM_IDENTIFIER_PTR Algorithm;
            public CRYPT_BIT_BLOB PublicKey;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CERT_CONTEXT
        {
            public int dwCertEncodingType;
            public IntPtr pbCertEncoded;
            public int cbCertEncoded;
            /// <summary>
            /// Points to the certificate's decoded CERT_INFO, the kind of pointer that
            /// rgpRecipients holds.
            /// </summary>
            public IntPtr pCertInfo;
            public IntPtr hCertStore;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CERT_INFO
        {
            public int dwVersion;
            public CRYPTOAPI_BLOB SerialNumber;
            public CRYPT_ALGORITHM_IDENTIFIER_PTR SignatureAlgorithm;
            public CRYPTOAPI_BLOB Issuer;
            public System.Runtime.InteropServices.ComTypes.FILETIME NotBefore;
            public System.Runtime.InteropServices.ComTypes.FILETIME NotAfter;
            public CRYPTOAPI_BLOB Subject;
            public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
            public CRYPT_BIT_BLOB IssuerUniqueId;
            public CRYPT_BIT_BLOB SubjectUniqueId;
            public int cExtension;
            public IntPtr rgExtension;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CMSG_ENVELOPED_ENCODE_INFO
        {
            /// <summary>
            /// Must be set to Marshal.SizeOf of this struct; CryptoAPI reads it to tell which
            /// version of the structure it was given.
            /// </summary>
            public int cbSize;
            public IntPtr hCryptProv;
            public CRYPT_ALGORITHM_IDENTIFIER ContentEncryptionAlgorithm;
            public IntPtr pvEncryptionAuxInfo;
            public int cRecipients;
            /// <summary>
            /// Unmanaged array of cRecipients pointers, one to each recipient's CERT_INFO.
            /// </summary>
            public IntPtr rgpRecipients;
        }

        /// <summary>
        /// Crypt32 calls this with each chunk of encoded output. The chunk at pbData is valid only
        /// during the call, fFinal marks the last chunk, and returning false makes the update fail.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate bool StreamOutputCallbackDelegate(IntPtr pvArg, IntPtr pbData, int cbData, bool fFinal);

        [StructLayout(LayoutKind.Sequential)]
        public struct CMSG_STREAM_INFO
        {
            /// <summary>
            /// Total content length when it is known; CMSG_INDEFINITE_LENGTH (0xFFFFFFFF, -1 as an
            /// int) asks for indefinite-length encoding.
            /// </summary>
            public int cbContent;
            /// <summary>
            /// Marshalled as a native function pointer. The delegate must stay referenced until
            /// CryptMsgClose, or the garbage collector may free it while crypt32 still calls it.
            /// </summary>
            public StreamOutputCallbackDelegate pfnStreamOutput;
            public IntPtr pvArg;

            public CMSG_STREAM_INFO(int content, StreamOutputCallbackDelegate output, IntPtr arg)
            {
                cbContent = content;
                pfnStreamOutput = output;
                pvArg = arg;
            }
        }

        /// <summary>
        /// Returns the message handle, or IntPtr.Zero on failure with the error in
        /// Marshal.GetLastWin32Error. CharSet.Ansi passes pszInnerContentObjID as an ANSI string.
        /// </summary>
        [DllImport("Crypt32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern IntPtr CryptMsgOpenToEncode(int dwMsgEncodingType, int dwFlags, int dwMsgType,
            ref CMSG_ENVELOPED_ENCODE_INFO pvMsgEncodeInfo, string pszInnerContentObjID, ref CMSG_STREAM_INFO pStreamInfo);

        /// <summary>
        /// The last block must be passed with fFinal true, so that the encoder writes the closing
        /// part of the message through the callback.
        /// </summary>
        [DllImport("Crypt32.dll", SetLastError = true)]
        public static extern bool CryptMsgUpdate(IntPtr hCryptMsg, IntPtr pbData, int cbData, bool fFinal);

        [DllImport("Crypt32.dll", SetLastError = true)]
        public static extern bool CryptMsgClose(IntPtr hCryptMsg);
    }
}
