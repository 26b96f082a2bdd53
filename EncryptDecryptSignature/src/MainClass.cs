/*
 * Wraps Windows CryptoAPI message functions from Crypt32.dll to envelope data for one or more
 * X.509 recipient certificates. The interop structs and constants mirror native layouts. The
 * byte-array Encrypt collects each certificate's native handle and fills an encryption parameter
 * block with the chosen algorithm identifier. It then calls CryptEncryptMessage twice: first to
 * learn a size, then to fill a buffer that is trimmed to the reported length. The stream overload
 * buffers the whole source in memory, hands the bytes to that method and writes the result to the
 * destination; failures surface as ApplicationException carrying the system error text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace EncryptDecryptSignature
{
    public class MainClass : IDisposable
    {
        #region struct

        /// <summary>
        /// Parameter block for CryptEncryptMessage, passed by ref and marshaled sequentially, so
        /// field order and types must match the native struct. Encrypt leaves every field it does
        /// not set at zero.
        /// </summary>
        protected struct CRYPT_ENCRYPT_MESSAGE_PARA
        {
            public Int32 cbSize;
            public Int32 dwMsgEncodingType;
            public IntPtr hCryptProv;
            public CRYPT_ALGORITHM_IDENTIFIER ContentEncryptionAlgorithm;
            public IntPtr pvEncryptionAuxInfo;
            public Int32 dwFlags;
            public Int32 dwInnerContentType;
        }

        /// <summary>
        /// cCertStore gives how many store handles the array at prghCertStore holds.
        /// </summary>
        protected struct CRYPT_DECRYPT_MESSAGE_PARA
        {
            public Int32 cbSize;
            public Int32 dwMsgAndCertEncodingType;
            public Int32 cCertStore;
            public IntPtr prghCertStore;
            public Int32 dwFlags;
        }

        /// <summary>
        /// Each c/rg pair is a count plus a pointer to an array, so every count must match the
        /// number of entries its pointer refers to.
        /// </summary>
        protected struct CRYPT_SIGN_MESSAGE_PARA
        {
            public Int32 cbSize;
            public Int32 dwMsgEncodingType;
            public IntPtr pSigningCert;
            public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
            public IntPtr pvHashAuxInfo;
            public Int32 cMsgCert;
            public IntPtr rgpMsgCert;
            public Int32 cMsgCrl;
            public IntPtr rgpMsgCrl;
            public Int32 cAuthAttr;
            public IntPtr rgAuthAttr;
            public Int32 cUnauthAttr;
            public IntPtr rgUnauthAttr;
            public Int32 dwFlags;
            public Int32 dwInnerContentType;
            public CRYPT_ALGORITHM_IDENTIFIER HashEncryptionAlgorithm;
            public IntPtr pvHashEncryptionAuxInfo;
        }

        /// <summary>
        /// The three private fields are never assigned inside this type, so they only ever hold
        /// their default zero values when marshaled.
        /// </summary>
        protected struct CRYPT_VERIFY_MESSAGE_PARA
        {
            public Int32 cbSize;
            public Int32 dwMsgAndCertEncodingType;
            private IntPtr hCryptProv;
            private IntPtr pfnGetSignerCertificate;
            private IntPtr pvGetArg;
        }

        /// <summary>
        /// pszObjId is marshaled as a pointer to an ANSI string, so the algorithm object identifier
        /// travels as dotted text like the default in Encrypt.
        /// </summary>
        protected struct CRYPT_ALGORITHM_IDENTIFIER
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public String pszObjId;
            public CRYPTOAPI_BLOB Parameters;
        }

        /// <summary>
        /// pbData is a managed array here, while CRYPTOAPI_BLOB_ below carries the same length and
        /// data as an unsigned count and a raw pointer.
        /// </summary>
        protected struct CRYPTOAPI_BLOB
        {
            public Int32 cbData;
            public Byte[] pbData;
        }

        protected struct CRYPTOAPI_BLOB_
        {
            public UInt32 cbData;
            public IntPtr pbData;
        }

        protected struct CRYPT_ATTRIBUTE
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string pszObjId;
            public Int32 cValue;
            public IntPtr rgValue;
        }

        /// <summary>
        /// Mirrors the native certificate context; its pointer fields refer to memory held on the
        /// native side, not to managed objects.
        /// </summary>
        protected struct CERT_CONTEXT
        {
            public UInt32 dwCertEncodingType;
            public IntPtr pbCertEncoded;
            public UInt32 cbCertEncoded;
            public IntPtr pCertInfo;
            public IntPtr hCertStore;
        }

        protected struct CMSG_SIGNER_ENCODE_INFO
        {
            public int cbSize;
            public IntPtr pCertInfo;
            public IntPtr hCryptProv;
            public UInt32 dwKeySpec;
            public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
            public IntPtr pvHashAuxInfo;
            public int cAuthAttr;
            public IntPtr rgAuthAttr;
            public int cUnauthAttr;
            public IntPtr rgUnauthAttr;
        }

        /// <summary>
        /// cSigners counts the entries at rgSigners, which would be CMSG_SIGNER_ENCODE_INFO records
        /// laid out contiguously.
        /// </summary>
        protected struct CMSG_SIGNED_ENCODE_INFO
        {
            public int cbSize;
            public int cSigners;
            public IntPtr rgSigners;
            public int cCertEncoded;
            public IntPtr rgCertEncoded;
            public int cCrlEncoded;
            public IntPtr rgCrlEncoded;
        }

        /// <summary>
        /// Encoding-type bits are combined with bitwise OR, so Encrypt's PKCS_7_ASN_ENCODING |
        /// X509_ASN_ENCODING passes 0x00010001.
        /// </summary>
        protected const Int32 X509_ASN_ENCODING = 0x00000001;
        protected const Int32 PKCS_7_ASN_ENCODING = 0x00010000;
        protected const Int32 CMSG_DETACHED_FLAG = 0x00000004;
        protected const Int32 CRYPT_ACQUIRE_CACHE_FLAG = 0x00000001;
        protected const Int32 CRYPT_ACQUIRE_COMPARE_KEY_FLAG = 0x00000004;
        protected const Int32 AT_KEYEXCHANGE = 1;
        protected const Int32 CMSG_SIGNED = 2;
        protected const Int32 CMSG_CONTENT_PARAM = 0x00000002;
        protected const String szOID_RSA_signingTime = "1.2.840.113549.1.9.5";
        protected const String GOST_R_34_11_94 = "1.2.643.2.2.9";

        #endregion //struct

        #region import/export
        /// <summary>
        /// SetLastError = true on each import keeps the native error code, so a new
        /// Win32Exception() created right after a false return reads that code's message.
        /// </summary>
        [DllImport("Crypt32.dll", SetLastError = true)]
        protected static extern Boolean CryptEncryptMessage(
            ref CRYPT_ENCRYPT_MESSAGE_PARA pEncryptPara,
            Int32 cRecipientCert,
            IntPtr[] rgpRecipientCert,
            Byte[] pbToBeEncrypted,
            Int32 cbToBeEncrypted,
            Byte[] pbEncryptedBlob,
            ref Int32 pcbEncryptedBlob);

        [DllImport("Crypt32.dll", SetLastError = true)]
        protected static extern Boolean CryptDecryptMessage(
            ref CRYPT_DECRYPT_MESSAGE_PARA pDecryptPara,
            Byte[] pbEncryptedBlob,
            Int32 cbEncryptedBlob,
            Byte[] pbDecrypted,
            ref Int32 pcbDecrypted,
            IntPtr ppXchgCert);

        [DllImport("Crypt32.dll", SetLastError = true)]
        protected static extern Boolean CryptSignMessage(
            ref CRYPT_SIGN_MESSAGE_PARA pSignPara,
            UInt32 fDetachedSignature,
            Int32 cToBeSigned,
            IntPtr[] rgpbToBeSigned,
            Int32[] rgcbToBeSigned,
            Byte[] pbSignedBlob,
            ref Int32 pcbSignedBlob);

        [DllImport("Crypt32.dll", SetLastError = true)]
        protected static extern Boolean CryptVerifyDetachedMessageSignature(
            ref CRYPT_VERIFY_MESSAGE_PARA pVerifyPara,
            Int32 dwSignerIndex,
            Byte[] pbDetachedSignBlob,
            Int32 cbDetachedSignBlob,
            Int32 cToBeSigned,
            IntPtr[] rgpbToBeSigned,
            Int32[] rgcbToBeSigned,
            IntPtr ppSignerCert);

        [DllImport("Crypt32.dll", SetLastError = true)]
        protected static extern Boolean CryptVerifyMessageSignature(
            ref CRYPT_VERIFY_MESSAGE_PARA pVerifyPara,
            Int32 dwSignerIndex,
            Byte[] pbSignedBlob,
            Int32 cbSignedBlob,
            Byte[] pbDecoded,
            ref Int32 pcbDecoded,
            IntPtr ppSignerCert);

        /// <summary>
        /// phCryptProv receives a provider handle, and pfCallerFreeProv reports whether the caller
        /// must release it, which is what CryptReleaseContext below does.
        /// </summary>
        [DllImport("Crypt32.dll", SetLastError = true)]
        protected static extern Boolean CryptAcquireCertificatePrivateKey(
            IntPtr pCert,
            Int32 dwFlags,
            IntPtr pvReserved,
            ref IntPtr phCryptProv,
            ref Int32 pdwKeySpec,
            ref Boolean pfCallerFreeProv);

        [DllImport("Crypt32.dll", SetLastError = true)]
        protected static extern Boolean CryptEncodeObject(
            Int32 dwCertEncodingType,
            String lpszStructType,
            Byte[] pvStructInfo,
            Byte[] pbEncoded,
            ref Int32 pcbEncoded);

        [DllImport("Crypt32.dll", SetLastError = true)]
        protected static extern Int32 CryptMsgCalculateEncodedLength(
            Int32 dwMsgEncodingType,
            Int32 dwFlags,
            Int32 dwMsgType,
            ref CMSG_SIGNED_ENCODE_INFO pvMsgEncodeInfo,
            String pszInnerContentObjID,
            Int32 cbData);

        [DllImport("Crypt32.dll", SetLastError = true)]
        protected static extern IntPtr CryptMsgOpenToEncode(
            Int32 dwMsgEncodingType,
            Int32 dwFlags,
            Int32 dwMsgType,
            ref CMSG_SIGNED_ENCODE_INFO pvMsgEncodeInfo,
            String pszInnerContentObjID,
            IntPtr pStreamInfo);

        [DllImport("Crypt32.dll", SetLastError = true)]
        protected static extern Boolean CryptMsgUpdate(
            IntPtr hCryptMsg,
            byte[] pbData,
            Int32 cbData,
            Boolean fFinal);

        [DllImport("Crypt32.dll", SetLastError = true)]
        protected static extern Boolean CryptMsgGetParam(
            IntPtr hCryptMsg,
            Int32 dwParamType,
            Int32 dwIndex,
            Byte[] pvData,
            ref Int32 pcbData);

        [DllImport("Crypt32.dll", SetLastError = true)]
        protected static extern Boolean CryptMsgClose(
            IntPtr hCryptMsg);

        [DllImport("advapi32.dll", SetLastError = true)]
        protected static extern Boolean CryptReleaseContext(IntPtr hProv, Int32 dwFlags);
        #endregion //import/export

        #region Routine
        /// <summary>
        /// Encrypts Data into a PKCS #7 enveloped message for every certificate in Certificates,
        /// using the algorithm named by the OID string, and returns an array sized to exactly the
        /// bytes the API reported.
        /// </summary>
        public static byte[] Encrypt(byte[] Data, List<X509Certificate2> Certificates, string algorithm = "1.2.643.2.2.21")
        {
            // Handle is the native certificate context pointer; the X509Certificate2 objects stay
            // referenced by Certificates throughout the call, which keeps those pointers valid. A
            // null Certificates throws here.
            List<IntPtr> pCerts = new List<IntPtr>();
            foreach (X509Certificate2 certificate in Certificates)
                pCerts.Add(certificate.Handle);
            CRYPT_ENCRYPT_MESSAGE_PARA encryptPara = new CRYPT_ENCRYPT_MESSAGE_PARA()
            {
                cbSize = Marshal.SizeOf(typeof(CRYPT_ENCRYPT_MESSAGE_PARA)),
                dwMsgEncodingType = PKCS_7_ASN_ENCODING | X509_ASN_ENCODING,
                hCryptProv = IntPtr.Zero
            };
            // Parameters stays default, so no algorithm parameters are sent with the identifier.
            encryptPara.ContentEncryptionAlgorithm.pszObjId = algorithm;
            // Passing a null output buffer with length 0 makes the API write the required size
            // into encryptedLength. A null Data throws NullReferenceException at Data.Length
            // before any native call.
            Int32 encryptedLength = 0;
            if (!CryptEncryptMessage(
                ref encryptPara,
                pCerts.Count, pCerts.ToArray(), Data, Data.Length, null, ref encryptedLength))
            {
                throw new ApplicationException(
                    string.Format("Не удалось получить размер буфера для зашифрованных данных. Причина: {0}",
                        new Win32Exception().Message));
            }
            // Enlarges the buffer by one fifth of the reported size per recipient, with the
            // multiplication done before the integer division: 1000 bytes and 2 certificates give
            // 1000 + 2000 / 5 = 1400.
            encryptedLength += pCerts.Count * encryptedLength / 5;
            byte[] buffer = new byte[encryptedLength];
            // This second call overwrites encryptedLength with the number of bytes actually
            // written.
            if (!CryptEncryptMessage(
                ref encryptPara,
                pCerts.Count, pCerts.ToArray(), Data, Data.Length, buffer, ref encryptedLength))
            {
                throw new ApplicationException(
               string.Format("Не удалось получить зашифрованные данные. Причина: {0}",
                   new Win32Exception().Message));
            }
            // Copies only the written prefix, so the caller never receives the unused tail of the
            // enlarged buffer.
            byte[] encryptedData = new byte[encryptedLength];
            Array.Copy(buffer, encryptedData, encryptedLength);
            return encryptedData;
        }

        /// <summary>
        /// Reads SourceStream from its current position to the end, encrypts it in one call with
        /// the default algorithm, and writes the result to DestinationStream. Neither stream is
        /// closed or rewound, so the caller owns both.
        /// </summary>
        public static void Encrypt(Stream SourceStream, Stream DestinationStream, List<X509Certificate2> Certificates)
        {
            // The 1 MiB block only bounds each Read; the whole input still accumulates in
            // tempStream. An empty source produces an empty array for Encrypt.
            byte[] block = new byte[1048576];
            using (MemoryStream tempStream = new MemoryStream())
            {
                int read;
                while (0 < ((read = SourceStream.Read(block, 0, block.Length))))
                    tempStream.Write(block, 0, read);
                // ToArray copies the accumulated bytes, so memory peaks at roughly twice the input
                // size plus the encrypted output.
                byte[] encryptedData = Encrypt(tempStream.ToArray(), Certificates);
                DestinationStream.Write(encryptedData, 0, encryptedData.Length);
            }
        }
        #endregion //Routine

        /// <summary>
        /// The class has no instance fields, so Dispose has nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
