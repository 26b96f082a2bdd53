namespace CAPICOM
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Идентифицирует расположение хранилища сертификатов.
    /// </summary>
    [TypeIdentifier("bd26b198-ee42-4725-9b23-afa912434229", "CAPICOM.CAPICOM_STORE_LOCATION")]
    public enum CAPICOM_STORE_LOCATION
    {
        /// <summary>
        /// Сертификаты сохраняются в памяти. При этом не обращается внимание на поврежденные хранилища сертификатов 
        /// и другие ошибки.
        /// </summary>
        CAPICOM_MEMORY_STORE,
        
        /// <summary>
        /// Сертификаты сохраняются в хранилище сертификатов локального компьютера. 
        /// При использовании данного значения и открытии локального хранилища необходимо убедиться, 
        /// что вызывающий объект - администратор системы.
        /// Недопустимо использование константы CAPICOM_LOCAL_MACHINE_STORE для открытия хранилища в службах Microsoft 
        /// Internet Information Services (IIS), определяющих свойства CAPICOM, используемые на компьютере, 
        /// где установлены службы IIS.
        /// </summary>
        CAPICOM_LOCAL_MACHINE_STORE,
        
        /// <summary>
        /// Сертификаты сохраняются в хранилище сертификатов текущего пользователя.
        /// </summary>
        CAPICOM_CURRENT_USER_STORE,

        /// <summary>
        /// Сертификаты сохраняются в пользовательском хранилище сертификатов, определяемом в службе каталогов Active 
        /// Directory.
        /// </summary>
        CAPICOM_ACTIVE_DIRECTORY_USER_STORE,
        
        /// <summary>
        /// Сертификаты сохраняются на интеллектуальной карте. Только объекты CAPICOM Store.
        /// </summary>
        CAPICOM_SMART_CARD_USER_STORE
    }

    /// <summary>
    /// Определяет способ, которым осуществляется открытие хранилища.
    /// </summary>
    [TypeIdentifier("bd26b198-ee42-4725-9b23-afa912434229", "CAPICOM.CAPICOM_STORE_OPEN_MODE")]
    public enum CAPICOM_STORE_OPEN_MODE
    {
        /// <summary>
        /// Хранилище открывается только для чтения.
        /// </summary>
        CAPICOM_STORE_OPEN_READ_ONLY = 0,
        
        /// <summary>
        /// Хранилище открывается для чтения и записи.
        /// </summary>
        CAPICOM_STORE_OPEN_READ_WRITE = 1,
        
        /// <summary>
        /// Разрешаются максимальные доступы, которые разрешены к хранилищу. В случае явных отказов - 
        /// обеспечивается только доступ на чтение.
        /// </summary>
        CAPICOM_STORE_OPEN_MAXIMUM_ALLOWED = 2,
        
        /// <summary>
        /// Указывает на открытие существующего хранилища с запрещением его создания. По умолчанию - если хранилище 
        /// не существует - то оно будет создано. Используйте данный флаг при использовании CAPICOM в рамках ASP.Net 
        /// и режима impersonation, учетная запись которого не обладает правами на создание хранилища в реестре ('My').
        /// </summary>
        CAPICOM_STORE_OPEN_EXISTING_ONLY = 128,
        
        /// <summary>
        /// Включаются в набор открытых сертификатов архивированные сертификаты.
        /// </summary>
        CAPICOM_STORE_OPEN_INCLUDE_ARCHIVED = 256
    }

    /// <summary>
    /// Предоставляет расширенные функциональные возможности по аутентификации и шифрованию данных.
    /// </summary>
    [ComImport, Guid("6FE450DC-AD32-48D4-A366-01EE7E0B1374"), TypeIdentifier]
    public interface ICertificate2 : ICertificate
    {
        [DispId(2)]
        string SerialNumber { [return: MarshalAs(UnmanagedType.BStr)]  [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] get; }
        [DispId(3)]
        string SubjectName { [return: MarshalAs(UnmanagedType.BStr)]  [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; }
    }

    /// <summary>
    /// Содержит свойства и методы для работы с коллекцией объектов Certificate. 
    /// </summary>
    [ComImport, DefaultMember("Item"), Guid("68646716-BDA0-4046-AB82-4444BC93B84A"), TypeIdentifier]
    public interface ICertificates : IEnumerable
    {
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// Представляет зашифрованное или подписанное сообщение.
    /// </summary>
    [ComImport, Guid("AE9C454B-FC65-4C10-B130-CD9B45BA948B"), DefaultMember("Content"), TypeIdentifier]
    public interface ISignedData
    {
        [DispId(0)]
        string Content { [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

    /// <summary>
    /// Содержит свойства и методы для добавления удаления и открытия объекта Certificates.
    /// </summary>
    [ComImport, Guid("E860EF75-1B63-4254-AF47-960DAA3DD337"), DefaultMember("Certificates"), TypeIdentifier]
    public interface IStore
    {
        /// <summary>
        /// Возвращает объект Certificates, который содержит коллекцию сертификатов из хранилища.
        /// </summary>
        [DispId(0)]
        ICertificates Certificates { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] get; }
    }

    /// <summary>
    /// Содержит свойства и методы для добавления, удаления и открытия объекта Certificates.
    /// </summary>
    [ComImport, Guid("4DA6ABC4-BDCD-4317-B650-262075B93A9C"), DefaultMember("Certificates"), TypeIdentifier]
    public interface IStore2 : IStore
    {
        [DispId(0)]
        new ICertificates Certificates { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] get; }
    }

    /// <summary>
    /// Содержит свойства и методы для добавления, удаления и открытия объекта Certificates.
    /// </summary>
    [ComImport, Guid("F701F8EC-31C7-48FB-B621-5DE417C3A607"), DefaultMember("Certificates"), TypeIdentifier]
    public interface IStore3 : IStore2
    {
        /// <summary>
        /// Возвращает объект Certificates, который содержит коллекцию сертификатов из хранилища.
        /// </summary>
        [DispId(0)]
        new ICertificates Certificates { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] get; }

        /// <summary>
        /// Открывает хранилище сертификатов.
        /// </summary>
        /// <param name="StoreLocation">
        /// Содержит одну из констант, определенных в перечислении CAPICOM_STORE_LOCATION. Если параметр опущен, 
        /// определяется расположение в хранилище текущего пользователя.
        /// </param>
        /// <param name="StoreName">
        /// Содержит имя хранилища. Если параметр опущен, по умолчанию определяется хранилище сертификатов личных 
        /// сертификатов, используемое для хранения личного ключа и сертификата, связанных с имеющейся у пользователя 
        /// учетной записью.
        /// </param>
        /// <param name="OpenMode">
        /// Содержит одну из констант, определенных в перечислении CAPICOM_STORE_OPEN_MODE. Если параметр опущен, 
        /// по умолчанию хранилище открывается только для чтения.
        /// </param>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Open([In] CAPICOM_STORE_LOCATION StoreLocation = CAPICOM_STORE_LOCATION.CAPICOM_CURRENT_USER_STORE, [In, MarshalAs(UnmanagedType.BStr)] string StoreName = "My", [In] CAPICOM_STORE_OPEN_MODE OpenMode = CAPICOM_STORE_OPEN_MODE.CAPICOM_STORE_OPEN_READ_ONLY);
    }
}
