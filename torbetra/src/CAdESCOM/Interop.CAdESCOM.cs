namespace CAdESCOM
{
    using CAPICOM;
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Определяет тип атрибута, который требуется найти или задать.
    /// </summary>
    [TypeIdentifier("e00b169c-ae7f-45d5-9c56-672e2b8942e0", "CAdESCOM.CADESCOM_ATTRIBUTE")]
    public enum CADESCOM_ATTRIBUTE
    {
        CADESCOM_AUTHENTICATED_ATTRIBUTE_SIGNING_TIME = 0,
        CADESCOM_AUTHENTICATED_ATTRIBUTE_DOCUMENT_NAME = 1,
        CADESCOM_AUTHENTICATED_ATTRIBUTE_DOCUMENT_DESCRIPTION = 2,
        CADESCOM_AUTHENTICATED_ATTRIBUTE_MACHINE_INFO = 256,
        CADESCOM_ATTRIBUTE_OTHER = -1
    }

    /// <summary>
    /// Определяет тип формата CAdES для электронного документа.
    /// </summary>
    [TypeIdentifier("e00b169c-ae7f-45d5-9c56-672e2b8942e0", "CAdESCOM.CADESCOM_CADES_TYPE")]
    public enum CADESCOM_CADES_TYPE
    {
        CADESCOM_CADES_DEFAULT = 0,
        CADESCOM_CADES_BES = 1,
        CADESCOM_CADES_T = 5,
        CADESCOM_CADES_X_LONG_TYPE_1 = 93,
        CADESCOM_PKCS7_TYPE = 65535
    }

    /// <summary>
    /// Определяет тип кодирования содержимого подписанного документа.
    /// </summary>
    [TypeIdentifier("e00b169c-ae7f-45d5-9c56-672e2b8942e0", "CAdESCOM.CADESCOM_CONTENT_ENCODING_TYPE")]
    public enum CADESCOM_CONTENT_ENCODING_TYPE
    {
        CADESCOM_STRING_TO_UCS2LE,
        CADESCOM_BASE64_TO_BINARY
    }

    /// <summary>
    /// Определяет, какие данные должны отображаться в диалоговом окне <b>Signed Message Viewer Dialog Box</b>.
    /// </summary>
    [TypeIdentifier("e00b169c-ae7f-45d5-9c56-672e2b8942e0", "CAdESCOM.CADESCOM_DISPLAY_DATA")]
    public enum CADESCOM_DISPLAY_DATA
    {
        CADESCOM_DISPLAY_DATA_NONE,
        CADESCOM_DISPLAY_DATA_CONTENT,
        CADESCOM_DISPLAY_DATA_ATTRIBUTE,
    }

    /// <summary>
    /// Идентифицирует кодировку в виде объекта по определенному протоколу.
    /// </summary>
    [TypeIdentifier("e00b169c-ae7f-45d5-9c56-672e2b8942e0", "CAdESCOM.CAPICOM_ENCODING_TYPE")]
    public enum CAPICOM_ENCODING_TYPE
    {
        CAPICOM_ENCODE_BASE64 = 0,
        CAPICOM_ENCODE_BINARY = 1,
        CAPICOM_ENCODE_ANY = -1
    }

    /// <summary>
    /// Предоставляет расширенные функциональные возможности по шифрованию и аутентификации данных.
    /// </summary>
    [ComImport, Guid("3CE3D3E5-0815-4CCE-BAA6-F058A0EFF643"), DefaultMember("Content"), TypeIdentifier]
    public interface ICPSignedData : ISignedData
    {
        [DispId(0)]
        new string Content { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }

    /// <summary>
    /// Предоставляет расширенные функциональные возможности по шифрованию и аутентификации данных.
    /// </summary>
    [ComImport, Guid("7CEE3429-9E4F-44F4-B640-BB902786C811"), DefaultMember("Content"), TypeIdentifier]
    public interface ICPSignedData2 : ICPSignedData
    {
        [DispId(0)]
        new string Content { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }

    /// <summary>
    /// Предоставляет расширенные функциональные возможности по шифрованию и аутентификации данных.
    /// </summary>
    [ComImport, Guid("782964D8-94BF-4C1D-A6CF-FA9360E5C54F"), DefaultMember("Content"), TypeIdentifier]
    public interface ICPSignedData3 : ICPSignedData2
    {
        [DispId(0)]
        new string Content { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }

    /// <summary>
    /// Предоставляет расширенные функциональные возможности для шифрования и аутентификации данных.
    /// </summary>
    [DefaultMember("Content"), Guid("42A8CA34-7BF4-48EB-958A-20A6BD26BC42"), ComImport, TypeIdentifier]
    public interface ICPSignedData4 : ICPSignedData3
    {
        [DispId(0)]
        new string Content { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }

    /// <summary>
    /// Предоставляет расширенные функциональные возможности по шифрованию и аутентификации данных.
    /// </summary>
    [ComImport, DefaultMember("Content"), Guid("16801082-CB55-455B-8BE1-8F25303EDAC9"), TypeIdentifier]
    public interface ICPSignedData5 : ICPSignedData4
    {
        [DispId(0)]
        new string Content { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// Формирует электронную подпись CAdES. 
        /// </summary>
        /// <param name="Signer">Объект Signer.</param>
        /// <param name="CadesType">Значение константы <see cref="CADESCOM_CADES_TYPE"/>.</param>
        /// <param name="bDetached">Логическое значение, указывающее, следует ли создавать вложенное или не вложенное сообщение.</param>
        /// <param name="EncodingType">Значение константы <see cref="CAPICOM_ENCODING_TYPE"/>.</param>
        /// <returns>
        /// Возвращает созданное электронной подпись сообщение.
        /// </returns>
        [DispId(258)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        string SignCades([In, Optional, MarshalAs(UnmanagedType.Struct)] object Signer, [In] CADESCOM_CADES_TYPE CadesType = CADESCOM_CADES_TYPE.CADESCOM_CADES_DEFAULT, [In] bool bDetached = false, [In] CAPICOM_ENCODING_TYPE EncodingType = CAPICOM_ENCODING_TYPE.CAPICOM_ENCODE_BASE64);

        /// <summary>
        /// Проверяет подлинность и целостность данных электронной подписи CAdES.
        /// </summary>
        /// <param name="SignedMessage">
        /// Строка, содержащая из вложенное, так и не вложенное сообщение, кодированное с помощью стандарта Base64.
        /// </param>
        /// <param name="CadesType">Значение константы <see cref="CADESCOM_CADES_TYPE"/>.</param>
        /// <param name="bDetached">Логическое значение, указывающее, следует ли создавать вложенное или не вложенное сообщение.</param>
        [DispId(260)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void VerifyCades([In, MarshalAs(UnmanagedType.BStr)] string SignedMessage, [In] CADESCOM_CADES_TYPE CadesType = CADESCOM_CADES_TYPE.CADESCOM_CADES_DEFAULT, [In] bool bDetached = false);

        /// <summary>
        /// Возвращает улучшенную ранее сформированную электронную подпись CAdES указанного типа. 
        /// </summary>
        /// <param name="CadesType">Значение константы <see cref="CADESCOM_CADES_TYPE"/>.</param>
        /// <param name="TSAAddress">URL-строка для подключения к серверу штампов времени (TSA - Time Stamp Authority).</param>
        /// <param name="EncodingType">Значение константы <see cref="CAPICOM_ENCODING_TYPE"/>.</param>
        /// <returns>
        /// Возвращает улучшенную ранее сформированную для данного сообщения подпись в указанном формате.
        /// </returns>
        [DispId(261)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        string EnhanceCades([In] CADESCOM_CADES_TYPE CadesType = CADESCOM_CADES_TYPE.CADESCOM_CADES_DEFAULT, [In, MarshalAs(UnmanagedType.BStr)] string TSAAddress = "", [In] CAPICOM_ENCODING_TYPE EncodingType = CAPICOM_ENCODING_TYPE.CAPICOM_ENCODE_BASE64);

        /// <summary>
        /// Определяет метод кодирования, который требуется использовать для кодирования содержимого подписанного сообщения.
        /// </summary>
        [DispId(262)]
        CADESCOM_CONTENT_ENCODING_TYPE ContentEncoding { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x106)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x106)] [param: In] set; }

        /// <summary>
        /// Определяет тип данных, требуемый в диалоговом окне <b>Signed Message Viewer Dialog Box</b>.
        /// </summary>
        [DispId(0x110)]
        CADESCOM_DISPLAY_DATA DisplayData { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x110)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x110)] [param: In] set; }
    }

    /// <summary>
    /// Сведения об объекте хранилища.
    /// </summary>
    [ComImport, Guid("4552F41D-0C10-4C60-90FB-0D33709575CE"), DefaultMember("Certificates"), TypeIdentifier]
    public interface ICPStore : IStore3
    {
        /// <summary>
        /// Возвращает объект Certificates, который содержит коллекцию сертификатов из хранилища.
        /// </summary>
        [DispId(0)]
        new ICertificates Certificates { [return: MarshalAs(UnmanagedType.Interface)][MethodImpl(MethodImplOptions.InternalCall), DispId(0)] get; }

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
        /// хранилище открывается только для чтения.
        /// </param>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void Open([In] CAPICOM_STORE_LOCATION StoreLocation = CAPICOM_STORE_LOCATION.CAPICOM_CURRENT_USER_STORE, [In, MarshalAs(UnmanagedType.BStr)] string StoreName = "My", [In] CAPICOM_STORE_OPEN_MODE OpenMode = CAPICOM_STORE_OPEN_MODE.CAPICOM_STORE_OPEN_READ_ONLY);

        /// <summary>
        /// Закрывает хранилище сертификатов.
        /// </summary>
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Close();
    }
}
