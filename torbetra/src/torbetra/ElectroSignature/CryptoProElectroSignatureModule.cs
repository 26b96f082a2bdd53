/*
 * Makes detached CMS/PKCS#7 signatures with the .NET SignedCms class, using a certificate the user
 * picks from the current user's personal store in a Windows selection dialog. Sign and AddSign
 * each ask for a certificate, sign, and return the DER-encoded message, or null when no
 * certificate is picked or signing fails; errors are shown in a message box, not thrown. The
 * splash field holds a SignProgress form created by AnimateComputingSignature, and SafeClose
 * closes it from any thread.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;
using X509Certificate2UI = CertificatePicker.X509Certificate2UI;

namespace torbetra.ElectroSignature
{
    public class CryptoProElectroSignatureModule:IElectroSignatureModule
    {
        SignProgress splash;

        public byte[] Sign(byte[] body)
        {
            X509Certificate2 cert = GetSignerCert();
            if (cert == null)
                return null;
            ContentInfo content = new ContentInfo(body);
            // The second argument, true, makes the signature detached: the encoded result holds
            // only the signature, so a verifier needs the original bytes as well.
            SignedCms signedCms = new SignedCms(content, true);
            CmsSigner cmsSigner = new CmsSigner(cert);
            
            try
            {
                // With silent set to false, the crypto provider may show its own prompts, for
                // example for the key password.
                signedCms.ComputeSignature(cmsSigner, false);                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return null;
            }
            finally
            {
                // Runs after both success and failure; it does nothing while splash is null.
                SafeClose();
            }
            return signedCms.Encode();
        }

        /// <summary>
        /// Signs src the same way as Sign; a signed message msg, when given, keeps its signatures and
        /// gets the new one added; the splash is not closed here.
        /// </summary>
        public byte[] AddSign(byte[] src, byte[] msg)
        {
            X509Certificate2 cert = GetSignerCert();
            if (cert == null)
                return null;
            ContentInfo content = new ContentInfo(src);
            SignedCms signedCms = new SignedCms(content, true);
            if (msg != null)
                signedCms.Decode(msg);
            CmsSigner cmsSigner = new CmsSigner(cert);
            try
            {
                signedCms.ComputeSignature(cmsSigner, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return null;
            }
            return signedCms.Encode();
        }

        private void SafeClose()
        {
            if (splash != null)
            {
                // Invoke runs Close on the thread that owns the form, because a form may only be
                // closed from its own thread.
                if (splash.InvokeRequired)
                    splash.Invoke(new Action(() => splash.Close()));
                else
                    splash.Close();
            }
        }


        private void AnimateComputingSignature()
        {
            splash = new SignProgress();
            // ShowDialog blocks its caller until the form is closed, for example by SafeClose from
            // another thread.
            splash.ShowDialog();
        }


        public static X509Certificate2 GetSignerCert()
        {
            // 'MY' is the current user's personal store; OpenExistingOnly makes Open fail instead
            // of creating the store.
            X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);
            X509Certificate2Collection certificates = store.Certificates;
            // Cancelling the dialog gives an empty collection, which is turned into null.
            X509Certificate2Collection selected = X509Certificate2UI.SelectFromCollection(certificates, "Выбор секретного ключа по сертификату", "Выберите сертификат соответствующий Вашему секретному ключу.", X509SelectionFlag.SingleSelection);
            store.Close();
            if (selected.Count == 0)
            {
                return null;
            }
            return selected[0];
        }

        public static X509Certificate2Collection GetSignerCertCollection()
        {
            X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);
            X509Certificate2Collection certificates = store.Certificates;
            // Same dialog, but several certificates may be picked; an empty choice again gives
            // null.
            X509Certificate2Collection selected = X509Certificate2UI.SelectFromCollection(certificates, "Выбор секретного ключа по сертификату", "Выберите сертификат соответствующий Вашему секретному ключу.", X509SelectionFlag.MultiSelection);
            if (selected.Count == 0)
            {
                return null;
            }
            return selected;
        }
    }
}
