// Stand-in for CryptoPro's CAdESCOM/CAPICOM COM objects: the certificate stores (CAPICOM.Store,
// CAdESCOM.CPStore) over .NET's X509Store. Open opens the named store of the current user (or of the
// machine); Certificates lists its certificates in store order, each a CAPICOM.Certificate over the
// X509Certificate2 (with its private key, where the store holds one). Under Mono the current user's
// stores are the folders of ~/.config/.mono/certs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using CAPICOM;

namespace CAPICOM
{
    /// <summary>
    /// Сертификат (база ICertificate2).
    /// </summary>
    public interface ICertificate
    {
    }

    /// <summary>
    /// Сертификат хранилища.
    /// </summary>
    public class Certificate : ICertificate2
    {
        internal Certificate(X509Certificate2 certificate)
        {
            X509 = certificate;
        }

        internal X509Certificate2 X509 { get; }

        public string SerialNumber => X509.SerialNumber;

        public string SubjectName => X509.Subject;
    }

    /// <summary>
    /// Коллекция сертификатов хранилища.
    /// </summary>
    public class Certificates : ICertificates
    {
        private readonly List<Certificate> items = new List<Certificate>();

        internal Certificates(X509Certificate2Collection certificates)
        {
            foreach (X509Certificate2 certificate in certificates)
                items.Add(new Certificate(certificate));
        }

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>
    /// Хранилище сертификатов.
    /// </summary>
    public class Store : IStore3
    {
        protected X509Store store;

        public ICertificates Certificates => new Certificates(store.Certificates);

        public void Open(CAPICOM_STORE_LOCATION StoreLocation = CAPICOM_STORE_LOCATION.CAPICOM_CURRENT_USER_STORE, string StoreName = "My", CAPICOM_STORE_OPEN_MODE OpenMode = CAPICOM_STORE_OPEN_MODE.CAPICOM_STORE_OPEN_READ_ONLY)
        {
            StoreLocation location;
            if (StoreLocation == CAPICOM_STORE_LOCATION.CAPICOM_CURRENT_USER_STORE)
                location = System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
            else if (StoreLocation == CAPICOM_STORE_LOCATION.CAPICOM_LOCAL_MACHINE_STORE)
                location = System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine;
            else
                throw new NotSupportedException("Расположение хранилища не поддерживается: " + StoreLocation);
            // READ_ONLY, READ_WRITE and MAXIMUM_ALLOWED have the same values in OpenFlags.
            var flags = (OpenFlags)((int)OpenMode & 3);
            if ((OpenMode & CAPICOM_STORE_OPEN_MODE.CAPICOM_STORE_OPEN_EXISTING_ONLY) != 0)
                flags |= OpenFlags.OpenExistingOnly;
            if ((OpenMode & CAPICOM_STORE_OPEN_MODE.CAPICOM_STORE_OPEN_INCLUDE_ARCHIVED) != 0)
                flags |= OpenFlags.IncludeArchived;
            store = new X509Store(StoreName, location);
            store.Open(flags);
        }
    }
}

namespace CAdESCOM
{
    /// <summary>
    /// Хранилище сертификатов КриптоПро.
    /// </summary>
    public class CPStore : Store, ICPStore
    {
        public void Close()
        {
            store.Close();
        }
    }
}
