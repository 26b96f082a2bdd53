/*
 * Signs and verifies data in CAdES format through the CryptoPro CAdESCOM COM objects. A
 * certificate is found in the current user's 'My' store by subject CN or by serial number; without
 * an identifier, the user picks one in the CryptoProElectroSignatureModule dialog and it is
 * matched to a store entry by serial number. Sign makes a CAdES-BES signature over the data, then
 * enhances it to CAdES-T with a time stamp from the service whose address is read from the
 * TimeServerAddress application setting, and returns the decoded bytes. Verify checks a Base64
 * signature against Base64 content and throws on any failure.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;


using System.Configuration;

using CAdESCOM;
using CAPICOM;



namespace torbetra.ElectroSignature
{
    /// <summary>
    /// КриптоПро с CAdES форматом подписи
    /// </summary>
    public class SignCADES
    {
        /// <summary>
        /// Адрес службы штампов времени
        /// </summary>
        public string TSAAddress 
        { 
            // Read from the application configuration on every access and also written to the
            // console; null when the key is missing.
            get
            {
                Console.WriteLine(ConfigurationManager.AppSettings["TimeServerAddress"]);
                return ConfigurationManager.AppSettings["TimeServerAddress"];
            }             
        }

        public enum SignIDType
        {
            ByCertificateName = 0,
            BySerialNumber = 1,
        }

        /// <summary>
        /// Returns the first certificate in store order that matches and throws when none does; the
        /// name match is a substring test on the subject, so CertID 'Test' also matches
        /// 'CN=Tester'.
        /// </summary>
        public ICertificate2 GetCAPICOMCertificate(string CertID, SignIDType tp = SignIDType.ByCertificateName)
        {
            CPStore cpStore = new CPStore();
            cpStore.Open(CAPICOM_STORE_LOCATION.CAPICOM_CURRENT_USER_STORE, "My", CAPICOM_STORE_OPEN_MODE.CAPICOM_STORE_OPEN_READ_ONLY);
            ICertificate2 cert = null;
            foreach (var item in cpStore.Certificates)
            {
                switch (tp)
                {
                    case SignIDType.ByCertificateName:
                        if ((item as ICertificate2).SubjectName.Contains("CN=" + CertID))
                        {
                            cert = item as ICertificate2;
                        }
                        else
                            continue;
                        break;
                    case SignIDType.BySerialNumber:
                        // Case-insensitive comparison, so a serial number given in upper or lower
                        // case hex matches either way.
                        if (string.Compare((item as ICertificate2).SerialNumber, CertID, true) == 0)
                        {
                            cert = item as ICertificate2;
                        }
                        else
                            continue;
                        break;
                    default:
                        break;
                }
                if (cert != null)
                    break;
            }      
            

            if (cert == null)
            {
                cpStore.Close();
                throw new Exception(string.Format("Сертификат для {0} не найден", CertID));
            }
            cpStore.Close();
            return cert;
        }

        /// <summary>
        /// Serial numbers are compared with exact, case-sensitive string equality; throws when cert
        /// is null or no store entry matches.
        /// </summary>
        private ICertificate GetCAPICOMCertificate(X509Certificate2 cert)
        {
            if (cert != null)
            {
                Store cpStore = new Store();
                cpStore.Open(CAPICOM_STORE_LOCATION.CAPICOM_CURRENT_USER_STORE, "My", CAPICOM_STORE_OPEN_MODE.CAPICOM_STORE_OPEN_READ_ONLY);
                foreach (ICertificate2 storeCert in cpStore.Certificates)
                {
                    if (storeCert.SerialNumber.Equals(cert.SerialNumber)) return storeCert;
                }
            }
            throw new System.Security.Cryptography.CryptographicException("Невозможно найти или не указан сертификат");
        }

        /// <summary>
        /// Проверка ЭЦП
        /// </summary>
        /// <param name="sSignedMessage">Подпись в виде BASE64</param>
        /// <param name="dataToVerifyInBase64">Данные для проверки подписи в виде BASE64</param>
        /// <returns>true - подпись подтверждена, иначе выбрасывается исключение</returns>
        public bool Verify(string sSignedMessage, string dataToVerifyInBase64)
        {
            CadesSignedData oCadesSign = new CadesSignedData();
            try
            {
                // BASE64_TO_BINARY makes the library decode Content before hashing, so the
                // signature is checked against the original binary data.
                oCadesSign.ContentEncoding = CADESCOM_CONTENT_ENCODING_TYPE.CADESCOM_BASE64_TO_BINARY;
                oCadesSign.Content = dataToVerifyInBase64;
                // The final argument, true, treats the signature as detached from the content set
                // above.
                oCadesSign.VerifyCades(sSignedMessage, CADESCOM_CADES_TYPE.CADESCOM_CADES_BES, true);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a new Exception carrying only the original message,
                // so the method never returns false.
                throw new Exception(string.Format("Ошибка проверки подписи: " + ex.Message));
            }
            return true;
        }

        /// <summary>
        /// Подписать данные в формате CAdES-T
        /// </summary>
        public byte[] Sign(byte[] data, string CertID = null, SignIDType tp= SignIDType.ByCertificateName)
        {
            CPSigner signer = new CPSigner();
            string output = "";
            if (!string.IsNullOrEmpty(CertID))
            {
                // An explicit identifier avoids the selection dialog; when nothing matches, the
                // lookup throws before any signing starts.
                signer.Certificate = GetCAPICOMCertificate(CertID, tp);
            }
            else
            {
                signer.Certificate = GetCAPICOMCertificate(CryptoProElectroSignatureModule.GetSignerCert());
            }
            signer.TSAAddress = TSAAddress;
            signer.CheckCertificate = false;
            

            var signingTime = new CPAttribute();
            signingTime.Name = CADESCOM_ATTRIBUTE.CADESCOM_AUTHENTICATED_ATTRIBUTE_SIGNING_TIME;
            signingTime.Value = DateTime.Now;
            signer.AuthenticatedAttributes2.Add(signingTime);
            if (signer.Certificate != null)
            {
                try
                {
                    CAdESCOM.CadesSignedData oSig = new CadesSignedData();
                    // Content is handed over in Base64 and decoded to binary by the library, so
                    // the signature covers the original bytes.
                    oSig.ContentEncoding = CADESCOM_CONTENT_ENCODING_TYPE.CADESCOM_BASE64_TO_BINARY;
                    oSig.Content = Convert.ToBase64String(data);
                    oSig.DisplayData = CADESCOM_DISPLAY_DATA.CADESCOM_DISPLAY_DATA_CONTENT;
                    var cadesSigner = new CAdESCOM.CPSigner();
                    cadesSigner.Certificate = signer.Certificate;
                    // Makes a detached CAdES-BES signature; oSig keeps it internally for the
                    // enhancement step that follows.
                    string sSignedMessageCMS = oSig.SignCades(cadesSigner, CAdESCOM.CADESCOM_CADES_TYPE.CADESCOM_CADES_BES, true, CAdESCOM.CAPICOM_ENCODING_TYPE.CAPICOM_ENCODE_BASE64);
                    // Upgrades the kept signature to CAdES-T by requesting a time stamp from
                    // signer.TSAAddress; the result is Base64 and is decoded to bytes below.
                    output = oSig.EnhanceCades(CADESCOM_CADES_TYPE.CADESCOM_CADES_T, signer.TSAAddress, CAdESCOM.CAPICOM_ENCODING_TYPE.CAPICOM_ENCODE_BASE64);
                    
                    return Convert.FromBase64String(output);
                }
                catch (Exception ex)
                {
                    // Failures are rethrown with the time-stamp service address added to the
                    // message.
                    throw new Exception(string.Format("Ошибка подписи: {0} \nАдрес TSP: {1}", ex.Message, signer.TSAAddress));
                }

            }
            else
                return null;
        }   
    }
}
