// Stand-in for CryptoPro's CAdESCOM/CAPICOM COM objects: the signer (CPSigner), its authenticated
// attributes (CPAttribute) and the signed message (CadesSignedData), over .NET's SignedCms.
// SignCades makes a CMS signature over the content (decoded from base64 under
// CADESCOM_BASE64_TO_BINARY, else taken as UTF-16LE text), detached when asked, with the signer's
// certificate and private key and its signing-time attribute, and returns it in base64.
// VerifyCades checks a base64 signature against the content: the signature value and the content
// digest; the certificate's chain of trust is not checked. It throws on a mismatch.
// EnhanceCades makes no CAdES-T signature: the time stamp is the work of CryptoPro and of a
// time-stamp authority (TSA), and neither is here. It returns the signature SignCades made, as it is.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Text;
using CAPICOM;

namespace CAdESCOM
{
    /// <summary>
    /// Атрибут подписи.
    /// </summary>
    public class CPAttribute
    {
        public CADESCOM_ATTRIBUTE Name { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// Коллекция атрибутов подписи.
    /// </summary>
    public class CPAttributes
    {
        internal readonly List<CPAttribute> Items = new List<CPAttribute>();

        public void Add(CPAttribute attribute)
        {
            Items.Add(attribute);
        }
    }

    /// <summary>
    /// Подписант: сертификат с закрытым ключом и атрибуты подписи.
    /// </summary>
    public class CPSigner
    {
        public ICertificate Certificate { get; set; }

        public string TSAAddress { get; set; }

        public bool CheckCertificate { get; set; }

        public CPAttributes AuthenticatedAttributes2 { get; } = new CPAttributes();
    }

    /// <summary>
    /// Подписанное сообщение CAdES.
    /// </summary>
    public class CadesSignedData : ICPSignedData5
    {
        private byte[] signedMessage;

        public string Content { get; set; }

        public CADESCOM_CONTENT_ENCODING_TYPE ContentEncoding { get; set; }

        public CADESCOM_DISPLAY_DATA DisplayData { get; set; }

        /// <summary>
        /// The message is returned in base64, the one encoding the program asks for.
        /// </summary>
        public string SignCades(object Signer, CADESCOM_CADES_TYPE CadesType = CADESCOM_CADES_TYPE.CADESCOM_CADES_DEFAULT, bool bDetached = false, CAPICOM_ENCODING_TYPE EncodingType = CAPICOM_ENCODING_TYPE.CAPICOM_ENCODE_BASE64)
        {
            var signer = (CPSigner)Signer;
            var certificate = ((Certificate)signer.Certificate).X509;
            if (signer.CheckCertificate && !certificate.Verify())
                throw new CryptographicException("Сертификат не прошел проверку: " + certificate.Subject);
            var cmsSigner = new CmsSigner(certificate);
            foreach (var attribute in signer.AuthenticatedAttributes2.Items)
            {
                if (attribute.Name == CADESCOM_ATTRIBUTE.CADESCOM_AUTHENTICATED_ATTRIBUTE_SIGNING_TIME)
                    cmsSigner.SignedAttributes.Add(new Pkcs9SigningTime(Convert.ToDateTime(attribute.Value)));
            }
            var signedCms = new SignedCms(new ContentInfo(GetContent()), bDetached);
            signedCms.ComputeSignature(cmsSigner);
            signedMessage = signedCms.Encode();
            return Convert.ToBase64String(signedMessage);
        }

        public void VerifyCades(string SignedMessage, CADESCOM_CADES_TYPE CadesType = CADESCOM_CADES_TYPE.CADESCOM_CADES_DEFAULT, bool bDetached = false)
        {
            var signedCms = new SignedCms(new ContentInfo(GetContent()), bDetached);
            signedCms.Decode(Convert.FromBase64String(SignedMessage));
            signedCms.CheckSignature(true);
        }

        /// <summary>
        /// Returns the signature made by SignCades, without a time stamp (see the top of the file).
        /// </summary>
        public string EnhanceCades(CADESCOM_CADES_TYPE CadesType = CADESCOM_CADES_TYPE.CADESCOM_CADES_DEFAULT, string TSAAddress = "", CAPICOM_ENCODING_TYPE EncodingType = CAPICOM_ENCODING_TYPE.CAPICOM_ENCODE_BASE64)
        {
            if (signedMessage == null)
                throw new InvalidOperationException("Нет подписи для усовершенствования");
            return Convert.ToBase64String(signedMessage);
        }

        private byte[] GetContent()
        {
            if (ContentEncoding == CADESCOM_CONTENT_ENCODING_TYPE.CADESCOM_BASE64_TO_BINARY)
                return Convert.FromBase64String(Content);
            return Encoding.Unicode.GetBytes(Content);
        }
    }
}
