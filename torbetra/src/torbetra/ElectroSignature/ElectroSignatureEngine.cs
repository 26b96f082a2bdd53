/*
 * Packs report data and detached signatures into ZIP archives with SharpZipLib and reads them
 * back. Signing goes through CryptoProElectroSignatureModule, which asks the user to pick a
 * certificate, so Sign, SignArchive and AddSign can get null from it when no certificate is
 * chosen. SignArchive builds an archive holding one body entry and one '.sig' entry. AddSign later
 * reads such an archive, finds the '.xtdd' body and every entry whose extension contains '.sig',
 * signs the body again and rewrites the archive with the new signature appended as '.sigN'. The
 * static helpers list entries as ZipEntryData items, append files from disk and search text for a
 * power-of-attorney element, all using Decompress to read an entry's bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;


namespace torbetra.ElectroSignature
{
/// <summary>
/// Name and bytes of one file entry, produced by LoadArchiveData; Filename keeps only the last path
/// segment of the entry name.
/// </summary>
public struct ZipEntryData
{
    public string Filename { get; set; }
    public byte[] Data { get; set; }
}

public class ElectroSignatureEngine
{
    /// <summary>
    /// Makes detached CMS signatures after the user selects a certificate; used by Sign,
    /// SignArchive and AddSign.
    /// </summary>
    private CryptoProElectroSignatureModule _defaultSignatureModule = new CryptoProElectroSignatureModule();
    private SignCADES cadesSignatureModule = new SignCADES();        


    /// <summary>
    /// Родительская форма, на которой будет кнопка отмены
    /// </summary>
    public static Form ParentForm
    {
        get;
        set;
    }

    /// <summary>
    /// Подпись отчета по аккредитации для загрузки в электронный кабинет
    /// </summary>
    /// <param name="body">тело отчета</param>
    /// <returns>подписанный файл в формате ZIP - вместе с файлом подписи ВАРНИНГ: имя файла с подписью совпадает с именем файла отчета но с расширением .sig1</returns>
    public byte[] Sign(string name, byte[] body)
    {
        //Сжимаем файл
        using (var memoryStream = new MemoryStream())
        {
            // First pass: the report is wrapped in a one-entry ZIP, and it is that inner ZIP, not
            // the raw report, that gets signed and stored.
            using (var zipStream = new ZipOutputStream(memoryStream))
            {
                var newEntry = new ZipEntry(name);
                zipStream.PutNextEntry(newEntry);
                zipStream.Write(body, 0, body.Length);
            }
            // Read only after the inner using block has disposed the ZIP stream, because disposal
            // writes the central directory that completes the archive.
            body = memoryStream.ToArray();
            // Example: 'report.xml' becomes 'report.zip', the name under which the inner archive
            // is stored in the outer one.
            name = Path.ChangeExtension(name, "zip");
        } 
        // Null when the user cancels certificate selection or signing fails; in that case the
        // method returns null too.
        byte[] signature = _defaultSignatureModule.Sign(body);
        if (signature != null)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var zipStream = new ZipOutputStream(memoryStream))
                {
                    var newEntry = new ZipEntry(name);
                    zipStream.PutNextEntry(newEntry);
                    zipStream.Write(body, 0, body.Length);

                    // The signature entry is named after the inner archive with '.sig1' appended,
                    // e.g. 'report.zip.sig1'.
                    var sigEntry = new ZipEntry(name + ".sig1");
                    zipStream.PutNextEntry(sigEntry);
                    zipStream.Write(signature, 0, signature.Length);
                }
                return memoryStream.ToArray();
            }
        }
        else
            return null;
    }

    /// <summary>
    /// Подписать архив
    /// </summary>
    public byte[] SignArchive(string name, byte[] body, string ext=".xtdd")
    {
        // The signature is computed over the raw body before any archiving, so it checks against
        // the body entry exactly as it is extracted.
        byte[] signature = _defaultSignatureModule.Sign(body);
        if (signature == null)
            return null;
        
        using (var memoryStream = new MemoryStream())
        {
            using (var zipStream = new ZipOutputStream(memoryStream))
            {
                //Поскольку неизвестно сколько займет подпись - сделаем запас на объем данных и подписи
                //чтобы уменьшить число перераспределений памяти в процессе генерации
                memoryStream.SetLength(body.Length + signature.Length);
                // Only the base name is kept and ext replaces the original extension:
                // 'a/report.xml' with the default ext gives entries 'report.xtdd' and
                // 'report.xtdd.sig'.
                name = Path.GetFileNameWithoutExtension(name);
                var newEntry = new ZipEntry(name + ext);
                zipStream.PutNextEntry(newEntry);
                zipStream.Write(body, 0, body.Length);
                // Each entry is finished before the next one starts so that its compressed data
                // and header are complete.
                zipStream.CloseEntry();
                var sigEntry = new ZipEntry(name + ext+".sig");
                zipStream.PutNextEntry(sigEntry);
                zipStream.Write(signature, 0, signature.Length);
                zipStream.CloseEntry();
                // Cuts the stream back to the position actually written, removing the reserved
                // slack; the central directory is written after this, when the ZIP stream is
                // disposed, so ToArray after the inner using block returns the whole archive.
                memoryStream.SetLength(zipStream.Position);
            }
            return memoryStream.ToArray();
        }
    }

    /// <summary>
    /// Добавить подпись в zip на основе первой подписи в архиве (устарел)
    /// </summary>
    /// <param name="zipBytes">ZIP архив с подписью в неоригинальном виде</param>
    /// <returns>ZIP архив с подписью в неоригинальном виде - полностью готовый к выгрузке</returns>
    [Obsolete]
    public byte[] AddSign_OLD(byte[] zipBytes)
    {
        byte[] newSignature = null;
        byte[] firstSignature = null;
        byte[] body = null;
        ZipEntry sigZipEntry = null;
        ZipEntry bodyZipEntry = null;
        var sigEntries = new List<ZipEntry>();
        var existingSignatures = new List<byte[]>();
        var otherEntries = new List<ZipEntryData>();
        using (var memoryStream = new MemoryStream(zipBytes))
        {
            using (var zipFile = new ZipFile(memoryStream))
            {
                foreach (ZipEntry entry in zipFile)
                {
                    // Any extension containing '.sig' counts, so '.sig', '.sig1' and '.sig2' are
                    // all taken as signatures.
                    if (Path.GetExtension(entry.Name).ToLower().Contains(".sig"))
                    {
                        existingSignatures.Add(Decompress(zipFile, entry));
                        sigEntries.Add(entry);
                    }
                    else
                        otherEntries.Add(new ZipEntryData() { Filename = entry.Name, Data = Decompress(zipFile, entry) });
                }
                // An archive without any signature entry is rejected before any body lookup.
                if (sigEntries.Count == 0)
                    throw new InvalidOperationException("Файл подписи .sig1 не найден");
                sigZipEntry = sigEntries[0];
                // The body is named by the first signature with its last extension removed:
                // 'report.zip.sig1' leads to entry 'report.zip'; GetEntry gives null when no such
                // entry exists.
                bodyZipEntry = zipFile.GetEntry(Path.GetFileNameWithoutExtension(sigZipEntry.Name));
                if (bodyZipEntry == null)
                    throw new InvalidOperationException("Файл отчета не найден");
                // Entries other than the body and the signatures (e.g. a power of attorney) are
                // written again after the new signature.
                otherEntries.RemoveAll(o => o.Filename == bodyZipEntry.Name);
                firstSignature = Decompress(zipFile, sigZipEntry);
                body = Decompress(zipFile, bodyZipEntry);
                newSignature = _defaultSignatureModule.AddSign(body, firstSignature);
            }
        }
        if (newSignature != null)
        {
            string newSigName = Path.GetFileNameWithoutExtension(sigZipEntry.Name) + sigEntries.Count + Path.GetExtension(sigZipEntry.Name);
            using (var memoryStream = new MemoryStream())
            {
                using (var zipStream = new ZipOutputStream(memoryStream))
                {
                    var newEntry = new ZipEntry(bodyZipEntry.Name);
                    zipStream.PutNextEntry(newEntry);
                    zipStream.Write(body, 0, body.Length);
                    ///////////////////Существующие подписи
                    for (int i = 0; i < sigEntries.Count; i++)
                    {
                        ZipEntry zSig = sigEntries[i];
                        var sigEntry = new ZipEntry(zSig.Name);
                        zipStream.PutNextEntry(sigEntry);
                        byte[] signatureData = existingSignatures[i];
                        zipStream.Write(signatureData, 0, signatureData.Length);
                    }
                    ////////////////Новая подпись
                    {
                        newEntry = new ZipEntry(newSigName);
                        zipStream.PutNextEntry(newEntry);
                        zipStream.Write(newSignature, 0, newSignature.Length);
                    }
                    foreach (var other in otherEntries)
                    {
                        zipStream.PutNextEntry(new ZipEntry(other.Filename));
                        zipStream.Write(other.Data, 0, other.Data.Length);
                    }
                }
                return memoryStream.ToArray();
            }
        }
        else
            return null;
    }

    /// <summary>
    /// Decodes the bytes with StreamReader's default UTF-8 reading (a byte order mark is honoured)
    /// and does a plain substring search for the opening of a '&lt;Доверенность' element, so any
    /// element name starting with that text also matches.
    /// </summary>
    public static bool SourceContainsPowerOfAttorney(byte[] sourceBytes)
    {
        using (var sourceStream = new StreamReader(new MemoryStream(sourceBytes)))
        {
            string source = sourceStream.ReadToEnd();
            return source != null && source.Contains("<Доверенность");
        }
    }

    /// <summary>
    /// Same search as SourceContainsPowerOfAttorney, reading the whole file from disk; a missing
    /// file throws.
    /// </summary>
    public static bool FileContainsPowerOfAttorney(string filename)
    {
        using (var fileStream = new StreamReader(filename))
        {
            string source = fileStream.ReadToEnd();
            return source != null && source.Contains("<Доверенность");
        }
    }

    /// <summary>
    /// Decompresses entries one at a time and stops at the first whose text holds the marker; an
    /// archive with no entries gives false.
    /// </summary>
    public static bool ArchiveContaintsPowerOfAttorney(byte[] zipBytes)
    {
        using (var memoryStream = new MemoryStream(zipBytes))
        {
            using (var zipFile = new ZipFile(memoryStream))
            {
                foreach (ZipEntry entry in zipFile)
                {
                    byte[] data = Decompress(zipFile, entry);
                    if (SourceContainsPowerOfAttorney(data))
                        return true;

                }
            }
        }
        return false;
    }

    /// <summary>
    /// Rebuilds the archive in memory: every existing entry is decompressed and written again under
    /// its original name, then each listed file is appended under its bare file name.
    /// </summary>
    public static byte[] AddFilesToArchive(byte[] zipBytes, List<string> files)
    {
        using (var memoryStream = new MemoryStream(zipBytes))
        {
            using (var zipFile = new ZipFile(memoryStream))
            {
                using (var newArchiveStream = new MemoryStream())
                {
                    using (var zipStream = new ZipOutputStream(newArchiveStream))
                    {
                        //Поскольку неизвестно сколько займет подпись - сделаем запас в 2 раза от объема данных
                        //чтобы уменьшить число перераспределений памяти в процессе генерации
                        newArchiveStream.SetLength(memoryStream.Length*2);
                        foreach (ZipEntry entry in zipFile)
                        {
                            byte[] data = Decompress(zipFile, entry);
                            var newEntry = new ZipEntry(entry.Name);
                            zipStream.PutNextEntry(newEntry);
                            zipStream.Write(data, 0, data.Length);
                            zipStream.CloseEntry();
                        }
                        //  Добавляем файлы
                        foreach (string filename in files) 
                        {
                            // The whole file is read into memory; a missing or unreadable file
                            // throws and no archive is returned.
                            var data = File.ReadAllBytes(filename);
                            var entryName = Path.GetFileName(filename);
                            var fileEntry = new ZipEntry(entryName);
                            zipStream.PutNextEntry(fileEntry);
                            zipStream.Write(data, 0, data.Length);
                            zipStream.CloseEntry();
                        }
                        // Same trim as in SignArchive: drops the reserved length before the
                        // central directory is written on disposal.
                        newArchiveStream.SetLength(zipStream.Position);
                    }
                    return newArchiveStream.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// Загрузить содержимое архива
    /// </summary>
    public static List<ZipEntryData> LoadArchiveData(byte[] zipBytes)
    {
        var entries = new List<ZipEntryData>();
        using (var memoryStream = new MemoryStream(zipBytes))
        {
            using (var zipFile = new ZipFile(memoryStream))
            {
                foreach (ZipEntry entry in zipFile)
                {
                    // Directory entries are skipped; because Filename drops folder parts,
                    // 'docs/a.xml' and 'a.xml' both appear as 'a.xml'.
                    if (entry.IsFile)
                    {
                        var entryData = new ZipEntryData()
                        {
                            Filename = Path.GetFileName(entry.Name),
                            Data = Decompress(zipFile, entry)
                        };
                        entries.Add(entryData);
                    }
                }
            }
        }
        return entries;
    }

    /// <summary>
    /// Загрузить содержимое архива из файла
    /// </summary>
    public static List<ZipEntryData> LoadArchiveData(string filename)
    {
        // Reads the whole file and gives the same result as the byte overload.
        return LoadArchiveData(File.ReadAllBytes(filename));
    }

    /// <summary>
    /// Добавить подпись в архив
    /// </summary>
    public byte[] AddSign(byte[] zipBytes)
    {
        byte[] newSignature = null;
        byte[] body = null;
        ZipEntry bodyZipEntry = null;
        var sigEntries = new List<ZipEntry>();
        var existingSignatures = new List<byte[]>();
        var otherEntries = new List<ZipEntryData>();
        string newSigName="";
        using (var memoryStream = new MemoryStream(zipBytes))
        {
            using (var zipFile = new ZipFile(memoryStream))
            {
                // Classifies entries: an extension containing '.sig' marks a signature, an
                // extension containing '.xtdd' marks the body, and if several '.xtdd' entries
                // exist the last one read wins; any other entry (e.g. a power of attorney) is kept.
                foreach (ZipEntry entry in zipFile)
                {
                    string ext = Path.GetExtension(entry.Name).ToLower();
                    {
                        if (ext.Contains(".sig"))
                        {
                            existingSignatures.Add(Decompress(zipFile, entry));
                            sigEntries.Add(entry);
                        }
                        else
                            if (Path.GetExtension(entry.Name).ToLower().Contains(".xtdd"))
                            {
                                bodyZipEntry = entry;
                            }
                            else
                                otherEntries.Add(new ZipEntryData() { Filename = entry.Name, Data = Decompress(zipFile, entry) });
                    }
                }
                // Both a signature and a body must be present, otherwise InvalidOperationException
                // is thrown and nothing is signed.
                if (sigEntries.Count == 0)
                    throw new InvalidOperationException("Не найдено ни одной подписи");

                // The first signature's name gives the base for the new signature's name.
                var firstSigName = sigEntries.First().Name;
                if (bodyZipEntry == null)
                    throw new InvalidOperationException("Файл отчета не найден");

                body = Decompress(zipFile, bodyZipEntry);

                // Signs the decompressed body again as a separate detached signature that does not
                // depend on earlier signatures; the second argument null gives a message of its own.
                newSignature = _defaultSignatureModule.AddSign(body, null);
                if (newSignature == null)
                    return null;
                // Example: with 'report.xtdd.sig' as the first signature and one signature present
                // this gives 'report.xtdd.sig1', and with two present 'report.xtdd.sig2'.
                newSigName = Path.GetFileNameWithoutExtension(firstSigName) + ".sig" + sigEntries.Count;
                // If no certificate was chosen, null was returned above and nothing is rewritten.
                if (newSignature != null)
                {
                    var newSigEntry = new ZipEntry(newSigName);
                    sigEntries.Add(newSigEntry);
                    existingSignatures.Add(newSignature);
                }
            }
        }
        // Output order: body first, then the signatures in the order they were read, with the new
        // one last, then the other entries.
        using (var outputStream = new MemoryStream())
        {
            using (var zipStream = new ZipOutputStream(outputStream))
            {
                //Поскольку неизвестно сколько займет подпись - сделаем запас в 2 раза от объема данных
                //чтобы уменьшить число перераспределений памяти в процессе генерации
                outputStream.SetLength(body.Length*2);
                var newEntry = new ZipEntry(bodyZipEntry.Name);
                zipStream.PutNextEntry(newEntry);
                zipStream.Write(body, 0, body.Length);
                zipStream.CloseEntry();
                ///////////////////Существующие подписи
                for (int i = 0; i < sigEntries.Count; i++)
                {
                    ZipEntry zSig = sigEntries[i];
                    var sigEntry = new ZipEntry(zSig.Name);
                    zipStream.PutNextEntry(sigEntry);
                    byte[] signatureData = existingSignatures[i];
                    zipStream.Write(signatureData, 0, signatureData.Length);
                    zipStream.CloseEntry();
                }
                foreach (var other in otherEntries)
                {
                    zipStream.PutNextEntry(new ZipEntry(other.Filename));
                    zipStream.Write(other.Data, 0, other.Data.Length);
                    zipStream.CloseEntry();
                }
                // Trims the reserved length before disposal writes the central directory.
                outputStream.SetLength(zipStream.Position);
            }
            return outputStream.ToArray();
        }
    }

    /// <summary>
    /// Reads exactly the entry's declared uncompressed size; the size is cast to int, so an entry
    /// must be smaller than 2 GB.
    /// </summary>
    private static byte[] Decompress(ZipFile file, ZipEntry entry)
    {
        using (var inputStream = file.GetInputStream(entry))
        {
            using (var reader = new BinaryReader(inputStream))
            {
                return reader.ReadBytes((int)entry.Size);
            }
        }
    }
}
}
