/*
 * Encrypts a file as a CMS enveloped message addressed to one or two recipient certificates. The
 * path-based Encrypt loads the bank certificate from resources. It lets the user pick a personal
 * certificate and checks that certificate's validity dates. It then opens both files and passes
 * the recipients to the streaming Encrypt overload. That overload copies each recipient's
 * CERT_INFO into unmanaged memory and opens a CryptoAPI streaming encode handle. It feeds the
 * input through CryptMsgUpdate in fixed blocks, and CryptoAPI pushes the encoded bytes back
 * through StreamOutputCallback into the stream held in m_callbackFile. Other helpers encrypt a
 * byte array in memory, find one certificate by subject name, and save exactly two certificates to
 * an XML file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using X509Certificate2UI = CertificatePicker.X509Certificate2UI;
using CryptoStream.Properties;

namespace CryptoStream
{
  public class StreamCipher
  {
    /// <summary>
    /// Chunk size in bytes (256 KiB) for each CryptMsgUpdate call, and also the length of the
    /// single reusable read buffer.
    /// </summary>
    private static int BlockSize = 262144;
    /// <summary>
    /// Output stream shared between the streaming Encrypt and StreamOutputCallback; Encrypt must
    /// set it before the encode handle is opened, because the callback writes to it.
    /// </summary>
    FileStream m_callbackFile;

    /// <summary>
    /// Defaults to the directory of the running assembly; SaveToConfigFile writes the certificate
    /// list there.
    /// </summary>
    public string certificatesListPath { get; set; } = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    private string certificatesListFile = "cbr2017_sw.sto";

    public StreamCipher() { }

    /// <summary>
    /// Replaces the default directory used by SaveToConfigFile.
    /// </summary>
    public StreamCipher(string _certificatesListPath)
    {
      certificatesListPath = _certificatesListPath;
    }

    /// <summary>
    /// Шифрование файла.
    /// </summary>
    public void Encrypt(string pathSource, string pathEncr)
    {
      DateTime endDate;
      DateTime startDate;

      // The bank certificate is built from bytes embedded in the project resources, not read from
      // a certificate store.
      var bankCert = new X509Certificate2(Resources.Банк);
      if (bankCert == null)
      {
        throw new Exception("В системе нет сертификата банка");
      }

      // Returns null when the user closes the selection dialog without choosing, which leads to
      // the bank-only prompt below.
      var personalCert = GetCertCollection();
      if (personalCert == null)
      {
        var dialogResult = MessageBox.Show(
          "Если нажмёте \"Да (OK) \", то пакет будет зашифрован только на сертификате Банка России\nЕсли нажмёте \"Нет (CANCEL)\" то сможете выбрать сертификат повторно",

          "Вы отказались от выбора своего сертифика для шифрования пакета!",
          MessageBoxButtons.OKCancel, 
          MessageBoxIcon.Exclamation);
        // Cancel aborts with a message-less IOException; OK continues with an empty collection, so
        // the bank certificate becomes the only recipient.
        if (dialogResult != DialogResult.OK)
        {
          throw new IOException();
        }
        else
        personalCert = new X509Certificate2Collection();
      }
      else
      {
        var cert = personalCert[0];

        // Both date strings are parsed back into DateTime, and both parses must succeed, otherwise
        // the else branch throws.
        var effectiveDate = DateTime.TryParse(cert.GetEffectiveDateString(), out startDate);
        var expirationDate = DateTime.TryParse(cert.GetExpirationDateString(), out endDate);

        // CompareTo is negative when the end date is earlier than now, so a certificate that ended
        // yesterday gives expComp < 0 and fails as expired. A start date in the future gives
        // effectiveComp > 0 and fails as not yet valid.
        var expComp = endDate.CompareTo(DateTime.Now);
        var effectiveComp = startDate.CompareTo(DateTime.Now);

        if (expirationDate && effectiveDate)
        {
          if (expComp < 0)
            throw new Exception("Срок сертификата истёк.\nЗапросите и установите новый");
          if (effectiveComp > 0)
            throw new Exception("Срок сертификата ещё не наступил.\nЗапросите и установите другой");
        }
        else
        {
          throw new Exception("При проверке срока действия сертификата произошел сбой.\nПроверьте срок действия установленного сертификата");
        }
      }

      // The bank certificate is appended last, so recipients are either [personal, bank] or [bank]
      // alone.
      personalCert.Add(bankCert);

      var message = File.ReadAllBytes(pathSource);
      // The source must already exist; File.Create truncates any existing file at pathEncr.
      using (var source = File.Open(pathSource, FileMode.Open, FileAccess.Read))
      {
        using (var destination = File.Create(pathEncr))
        {
          if (!Encrypt(personalCert, source, destination))
            throw new Exception("Ошибка шифрования пакета");
        }
      }
    }

    /// <summary>
    /// Builds the whole envelope in memory: the message is wrapped as PKCS#7 data content and
    /// encrypted with the same content-encryption OID as the streaming path. Each certificate is
    /// identified by issuer and serial number.
    /// </summary>
    private byte[] EncryptData(byte[] message, X509Certificate2Collection certificates)
    {
      var content = new ContentInfo(new Oid("1.2.840.113549.1.7.1"), message);
      var envelopedCms = new EnvelopedCms(content, new AlgorithmIdentifier(new Oid("1.2.643.7.1.1.5.1.1")));
      var cmsRecipientCollection = new CmsRecipientCollection(SubjectIdentifierType.IssuerAndSerialNumber, certificates);
      envelopedCms.Encrypt(cmsRecipientCollection);
      return envelopedCms.Encode();
    }

    /// <summary>
    /// Casts every element to X509Certificate2; an element of the base type would raise
    /// InvalidCastException.
    /// </summary>
    private List<X509Certificate2> getCertificatesList(X509CertificateCollection certificates)
    {
      var certList = new List<X509Certificate2>(certificates.Count);
      foreach (X509Certificate certificate in certificates)
      {
        var cert = (X509Certificate2)certificate;
        certList.Add(cert);
      }

      return certList;
    }

    /// <summary>
    /// Requires exactly two certificates. Each is exported as DER, Base64-encoded with line breaks,
    /// and stored in the destinations array in collection order. The array is then serialized under
    /// certificatesListPath with certificatesListFile as the name, asking for the parent directory
    /// to be created.
    /// </summary>
    private void SaveToConfigFile(X509CertificateCollection certCollection)
    {
      if (certCollection.Count != 2)
      {
        throw new Exception("Сертификатов должно быть ДВА");
      }

      var destinations = new destinations();
      destinations.X509Certificate = new string[certCollection.Count];

      X509Certificate certificate = certCollection[0];
      string base64 = Convert.ToBase64String(certificate.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks);
      destinations.X509Certificate[0] = base64;

      certificate = certCollection[1];
      base64 = Convert.ToBase64String(certificate.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks);
      destinations.X509Certificate[1] = base64;

      Directory.CreateDirectory(certificatesListPath);
      XmlFactory.Serialize(certificatesListPath, destinations, certificatesListFile, true);
    }
    /// <summary>
    /// Searches the current user's personal store by subject name, including certificates that are
    /// not currently valid (last argument false). It throws unless exactly one certificate matches.
    /// </summary>
    private X509Certificate GetCertificate(string signerName)
    {
      var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
      store.Open(OpenFlags.OpenExistingOnly);

      var collection = store.Certificates.Find(X509FindType.FindBySubjectName, signerName, false);
      if (collection.Count == 0)
      {
        throw new Exception($@"Сертификат получателя {signerName} не найден.");
      }

      if (collection.Count > 1)
      {
        throw new Exception($"Найдено больше одного сертификата получателя.");
      }

      var recipientCert = collection[0];

      store.Close();
      return recipientCert;
    }
    /// <summary>
    /// Shows the Windows certificate picker over all of the current user's personal certificates
    /// with single selection. An empty selection is mapped to null, so callers never receive an
    /// empty collection from here.
    /// </summary>
    private static X509Certificate2Collection GetCertCollection()
    {
      var store = new X509Store("MY", StoreLocation.CurrentUser);
      store.Open(OpenFlags.OpenExistingOnly);

      var storeCertificates = store.Certificates;
      var signCertificates = X509Certificate2UI.SelectFromCollection(
        storeCertificates,
        @"Выбор секретного ключа по сертификату",
        @"Выберите сертификат соответствующий Вашему секретному ключу.", X509SelectionFlag.SingleSelection);

      if (signCertificates.Count == 0)
      {
        return null;
      }
      else
      return signCertificates;
    }


    //=====================Способ 2=======================================
    #region RenneRa.NewEncrypt

    // Записывает закодированные данные, переданные обратным вызовом, в выходной файл.
    private bool StreamOutputCallback(IntPtr pvArg, IntPtr pbData, int cbData, bool fFinal)
    {
      // Проверяет, есть ли данные, и если их нет, выходит из метода.
      if (cbData == 0) return true;



      // Задает в массиве байтов длительность шифруемых данных.
      byte[] DataArray = new byte[cbData];

      // The native buffer belongs to CryptoAPI and is only valid during this call, so its cbData
      // bytes are copied into a managed array before writing.
      Marshal.Copy(pbData, DataArray, 0, cbData);

      // Записывает полученный блок в файл.
      m_callbackFile.Write(DataArray, 0, cbData);

      // Returning true lets CryptoAPI continue producing output.
      return true;
    }

    /// <summary>
    /// Streams inFile into an enveloped CMS message written to outFile. Any exception is printed to
    /// the console and swallowed, and the method then returns false. outFile is closed in finally
    /// whether or not encoding succeeded.
    /// </summary>
    public bool Encrypt(
        X509Certificate2Collection certsCollection,
        FileStream inFile,
        FileStream outFile)
    {
      bool success = false;

      Win32.CMSG_ENVELOPED_ENCODE_INFO EnvelopedInfoStruct = new Win32.CMSG_ENVELOPED_ENCODE_INFO();
      Win32.CMSG_STREAM_INFO StreamInfoStruct;
      Win32.CERT_CONTEXT[] CertContextArray;
      Win32.CERT_INFO[] CertInfoArray;

      IntPtr ptrRecipients = IntPtr.Zero;
      IntPtr ptrCMSG_ENVELOPED_ENCODE_INFO = IntPtr.Zero;
      IntPtr hCryptMsg = IntPtr.Zero;
      IntPtr ptrData = IntPtr.Zero;

      GCHandle PinDataArrayGCHandle = new GCHandle();

      // Задание форм-фактора/длины переменных.
      byte[] DataArray;
      long InFileLength;
      long bytesLeft;
      int bytesToRead;
      bool blnMsgUpdated = false;

      // Список выделенных указателей на CERT_INFO.
      var certInfoPointers = new List<IntPtr>();

      try
      {

        // Задание массивов байт и временных полей.
        InFileLength = inFile.Length;
        // Allocated once and pinned below; every block is read into the same buffer, whatever the
        // file size.
        DataArray = new byte[BlockSize];

        m_callbackFile = outFile;

        // Задание CMSG_STREAM_INFO. Указание недопустимого 
        // размера обращает к началу общего файла 
        // (поскольку декодируемый файл имеет переменный размер).
        StreamInfoStruct =
            new Win32.CMSG_STREAM_INFO(-1, StreamOutputCallback, IntPtr.Zero);

        // Определение количества сертификатов для переменной 
        //  "rgpRecipients.".
        int certCount = certsCollection.Count;

        // Задание переменных временного кэша для PKCS7.
        CertContextArray = new Win32.CERT_CONTEXT[certCount];
        // The managed CERT_CONTEXT and CERT_INFO copies are indexed in collection order, so
        // recipient i in rgpRecipients is certificate i of certsCollection.
        CertInfoArray = new Win32.CERT_INFO[certCount];

        // Задание счетчика цикла.
        int certsCounter = 0;

        // Задание указателя для переменной "rgpRecipients".
        int IntPtr_Size;

        // Выполнение цикла для заполнения массиа CertContextArray
        // и CertInfoArray сертификатами.
        foreach (X509Certificate2 cert in
            certsCollection)
        {
          // Помещение контекста сертификата в "CertContextArray"
          // для указанного сертификата.
          CertContextArray[certsCounter] =
              (Win32.CERT_CONTEXT)Marshal.PtrToStructure(
                  cert.Handle, typeof(Win32.CERT_CONTEXT));

          // Помещение информации сертификата в "CertContextArray",
          // использующего "CertContextArray".
          CertInfoArray[certsCounter] =
              (Win32.CERT_INFO)Marshal.PtrToStructure(
                  CertContextArray[certsCounter].pCertInfo,
                  typeof(Win32.CERT_INFO));
          // The loop reads CERT_CONTEXT from the certificate handle, then follows its pCertInfo
          // pointer to read CERT_INFO.
          certsCounter++;
        }

        // Определение IntPtr_Size для всей системы.
        IntPtr_Size = Marshal.SizeOf(typeof(IntPtr));
        // Задание rgpRecipients согласно размеру контейнера сертификата.
        ptrRecipients =
            Marshal.AllocHGlobal(IntPtr_Size * certCount);

        // Выполнение цикла для копирования элементов "CertInfoArray"
        //  в "rgpRecipients" для проверки клиента.
        for (int i = 0; i < certCount; i++)
        {
          // Копирование информации из "CertInfoArray", 
          // помещенной в "CertContextArry" в intPtr.
          IntPtr ptr = Marshal.AllocHGlobal(
              Marshal.SizeOf(typeof(Win32.CERT_INFO)));
          // Every allocation is recorded before it is filled, so finally can free it even if a
          // later step throws.
          certInfoPointers.Add(ptr);

          // fDeleteOld is false because the target memory is freshly allocated and holds no
          // previous structure.
          Marshal.StructureToPtr(
              CertInfoArray[i], ptr, false);
          // Добавление intPtr к "rgpRecipients".
          Marshal.WriteIntPtr(
              ptrRecipients, i * IntPtr_Size, ptr);

        }

        // Задание CMSG_ENVELOPED_ENCODE_INFO 
        //  для отправки закодированного сообщения.
        EnvelopedInfoStruct.cbSize =
            Marshal.SizeOf(typeof(Win32.CMSG_ENVELOPED_ENCODE_INFO));

        // Указание криптоконтекста 
        //  для отправки закодированного сообщения.
        EnvelopedInfoStruct.hCryptProv =
            IntPtr.Zero;

        // Указание алгоритма шифрования.
        EnvelopedInfoStruct.ContentEncryptionAlgorithm.pszObjId =
            "1.2.643.7.1.1.5.1.1";

        // Указание количества сертификатов.
        EnvelopedInfoStruct.cRecipients = certCount;

        // rgpRecipients is an unmanaged array of certCount pointers, each pointing to a CERT_INFO
        // copy made above.
        EnvelopedInfoStruct.rgpRecipients = ptrRecipients;

        // Выполнение кодирования cms-сообщения и вывода результата 
        //  в "ptrCMSG_ENVELOPED_ENCODE_INFO".
        ptrCMSG_ENVELOPED_ENCODE_INFO =
            Marshal.AllocHGlobal(Marshal.SizeOf(EnvelopedInfoStruct));
        Marshal.StructureToPtr(
            EnvelopedInfoStruct, ptrCMSG_ENVELOPED_ENCODE_INFO, false);

        // Выполнение Win32.CryptMsgOpenToEncode для открытия handle
        // для CMSG функций кодирования.
        hCryptMsg = Win32.CryptMsgOpenToEncode(
            Win32.MY_ENCODING_TYPE,
            0,
            Win32.CMSG_ENVELOPED,
            ref EnvelopedInfoStruct,
            null,
            ref StreamInfoStruct);
        // A zero handle means the open failed; the last Win32 error code is put into both the
        // message and the inner Win32Exception.
        if (hCryptMsg.Equals(IntPtr.Zero))
        {
          throw new Exception("CryptMsgOpenToEncode error #" +
              Marshal.GetLastWin32Error(),
              new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()));
        }

        // Выполнение Win32.CryptMsgUpdate для каждого блока в цикле 
        // до конца InFileLength.

        // Присвоение PinDataArrayGCHandle к DataArray. Так как в массиве
        // содержатся обновленные данные, переменные, обращающиеся  этому массиву,
        // должны быть переведены в форму - IntPtr.
        PinDataArrayGCHandle = GCHandle.Alloc(DataArray, GCHandleType.Pinned);

        // Присваивание IntPtr "PinDataArrayGCHandle".
        // К этому указателю будет обращаться Win32.CryptMsgUpdate.
        // Он ссылается на B "DataArray".
        ptrData = PinDataArrayGCHandle.AddrOfPinnedObject();

        // Задание счетчика цикла в InFileLength.
        bytesLeft = InFileLength;

        // Определение размера первого блока.
        if (InFileLength < BlockSize)
        {
          // A file shorter than one block is sent in one call; for example, a 1000-byte file gives
          // bytesToRead 1000, and that single update is final.
          bytesToRead = (int)InFileLength;
        }
        else
        {
          bytesToRead = BlockSize;
        }

        // Trace for 600000 bytes: block 1 sends 262144 (337856 left, not final). Block 2 sends
        // 262144 (75712 left, so bytesToRead shrinks to 75712). Block 3 sends 75712 with the final
        // flag set, and bytesLeft reaches 0.
        while (bytesLeft > 0)
        {
          // Выполнение Win32.CryptMsgUpdate 
          // в "ptrData" при "bToRead" положительных значениях.
          // Блок будет шифроваться до тех пор, пока в неполном блоке 
          // не будет достигнут чувствительный размер. Условия, присвоенные
          // последнему аргументу, проверяют длину файла. Присвоенная
          // "true", Win32.CryptMsgUpdate сообщает, что это последний элемент входного файла.
          
          inFile.Read(DataArray, 0, bytesToRead);

          // ptrData is the pinned address of DataArray, so CryptoAPI reads the bytes just loaded.
          // The last argument becomes true only when the remaining bytes fit in this call.
          blnMsgUpdated = Win32.CryptMsgUpdate(
              hCryptMsg, ptrData, bytesToRead, (bytesLeft <= bytesToRead));

          if (!blnMsgUpdated) // есть ошибка
          {
            throw new CryptographicException("CryptMsgUpdate error #" +
                Marshal.GetLastWin32Error(),
                new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()));
          }

          // Убавление bytesLeft из bytesToRead.
          bytesLeft = bytesLeft - bytesToRead;

          // Задание bytesToRead до bytesLeft, если у bytesLeft достаточно
          // маленькое значение, - CryptMsgUpdate не обработает 
          // данные с отрицательной длиной.
          if (bytesLeft < bytesToRead)
          {
            // Shrinks only the last block, so the total bytes passed to CryptMsgUpdate equals the
            // file length.
            bytesToRead = (int)bytesLeft;
          }

        }
        // CryptoAPI calls the callback delegate from every CryptMsgUpdate, so it must live until the last one.
        GC.KeepAlive(StreamInfoStruct.pfnStreamOutput);

        // Set only after every block has been accepted, so any failure above leaves the result
        // false.
        success = true;

      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }
      finally
      {
        // Удаление указателей.
        if (PinDataArrayGCHandle.IsAllocated)
        {
          // Unpinning lets the garbage collector move or reclaim the buffer again; IsAllocated
          // skips this if pinning never happened.
          PinDataArrayGCHandle.Free();
        }

        if (!ptrRecipients.Equals(IntPtr.Zero))
        {
          Marshal.FreeHGlobal(ptrRecipients);
        }

        if (!IntPtr.Zero.Equals(ptrCMSG_ENVELOPED_ENCODE_INFO))
        {
          Marshal.FreeHGlobal(ptrCMSG_ENVELOPED_ENCODE_INFO);
        }

        // Освобождение памяти, выделенной под CERT_INFO.
        foreach (IntPtr certInfoPointer in certInfoPointers)
        {
          if (!certInfoPointer.Equals(IntPtr.Zero))
          {
            // Frees each CERT_INFO copy that rgpRecipients pointed to; the pointer array itself
            // was freed just above.
            Marshal.FreeHGlobal(certInfoPointer);
          }
        }

        // Закрытие Output.
        if (m_callbackFile != null)
        {
          // Closes the stream passed in as outFile, because m_callbackFile refers to it.
          m_callbackFile.Close();
        }

        // Закрытие дескриптора cms-сообщения.
        if (!hCryptMsg.Equals(IntPtr.Zero))
        {
          // Releases the CryptoAPI message handle whenever CryptMsgOpenToEncode succeeded, even
          // after a failed update.
          Win32.CryptMsgClose(hCryptMsg);
        }
      }

      return success;
    }
    #endregion
  }
}
