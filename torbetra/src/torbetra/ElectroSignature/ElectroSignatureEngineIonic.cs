/*
 * Second version of the signing engine, built on DotNetZip (Ionic.Zip) instead of SharpZipLib.
 * Sign wraps a report in a one-entry ZIP, signs that ZIP through CryptoProElectroSignatureModule,
 * and packs the ZIP and its detached signature into an outer archive. AddSign reads an archive,
 * collects the entries whose extension starts with '.sig' and the body they name, signs the body
 * again and rewrites the archive with those signatures, the new one and its other entries.
 * Decompress extracts one entry into memory, and Unzip returns the bytes of an archive's first
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Ionic.Zip;

namespace torbetra.ElectroSignature
{
    public class ElectroSignatureEngineIonic
    {
        /// <summary>
        /// Held as the interface type; the CryptoPro module asks the user for a certificate and
        /// returns null when none is picked.
        /// </summary>
        private IElectroSignatureModule _defaultSignatureModule = new CryptoProElectroSignatureModule();
        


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
                using (var zipStream = new ZipOutputStream(memoryStream))
                {
                    // DotNetZip's PutNextEntry takes the entry name and creates the entry itself.
                    zipStream.PutNextEntry(name);
                    zipStream.Write(body, 0, body.Length);
                }
                // Taken after the inner using block has disposed the ZIP stream, which completes
                // the archive.
                body = memoryStream.ToArray();
                // Example: 'report.xml' becomes 'report.zip', the name of the inner archive inside
                // the outer one.
                name = Path.ChangeExtension(name, "zip");
            } 
            // Null when no certificate is chosen or signing fails, and the method then returns
            // null.
            byte[] signature = _defaultSignatureModule.Sign(body);
            if (signature != null)
            {
                using (var memoryStream = new MemoryStream())
                {
                    using (var zipStream = new ZipOutputStream(memoryStream))
                    {
                        zipStream.PutNextEntry(name);
                        zipStream.Write(body, 0, body.Length);

                        // Signature entry named like 'report.zip.sig1', next to the inner archive
                        // it signs.
                        zipStream.PutNextEntry(name + ".sig1");
                        zipStream.Write(signature, 0, signature.Length);
                    }
                    return memoryStream.ToArray();
                }
            }
            else
                return null;
        }

        public byte[] AddSign(byte[] zipBytes)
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
                using (var zipFile = ZipFile.Read(memoryStream))
                {
                    foreach (ZipEntry entry in zipFile)
                    {
                        // Extensions starting with '.sig' count, so '.sig1' written by Sign is taken
                        // as a signature too.
                        if (Path.GetExtension(entry.FileName).ToLower().StartsWith(".sig"))
                        {
                            existingSignatures.Add(Decompress(zipFile, entry));
                            sigEntries.Add(entry);
                        }
                        else
                            otherEntries.Add(new ZipEntryData() { Filename = entry.FileName, Data = Decompress(zipFile, entry) });
                    }
                    // Rejects an archive without any signature entry before looking for the body.
                    if (sigEntries.Count == 0)
                        throw new InvalidOperationException("Файл подписи .sigN не найден");
                    sigZipEntry = sigEntries[0];
                    // The body name is the first signature's name with '.sig' removed, e.g.
                    // 'report.zip.sig' leads to 'report.zip'; the indexer returns null when no
                    // entry has that name.
                    bodyZipEntry = zipFile[Path.GetFileNameWithoutExtension(sigZipEntry.FileName)];
                    if (bodyZipEntry == null)
                        throw new InvalidOperationException("Файл отчета не найден");
                    // Entries other than the body and the signatures (e.g. a power of attorney)
                    // are written again after the new signature.
                    otherEntries.RemoveAll(o => o.Filename == bodyZipEntry.FileName);
                    firstSignature = Decompress(zipFile, sigZipEntry);
                    body = Decompress(zipFile, bodyZipEntry);
                    newSignature = _defaultSignatureModule.AddSign(body, firstSignature);
                }
                if (newSignature != null)
                {
                    // Example: first signature 'report.zip.sig' with one signature present gives
                    // 'report.zip1.sig'.
                    string newSigName = Path.GetFileNameWithoutExtension(sigZipEntry.FileName) + sigEntries.Count + Path.GetExtension(sigZipEntry.FileName);
                    using (var outputStream = new MemoryStream())
                    {
                        using (var zipStream = new ZipOutputStream(outputStream))
                        {
                            zipStream.PutNextEntry(bodyZipEntry.FileName);
                            zipStream.Write(body, 0, body.Length);
                            ///////////////////Существующие подписи
                            for (int i = 0; i < sigEntries.Count; i++)
                            {
                                ZipEntry zSig = sigEntries[i];
                                // Existing signatures are written again in the order they were
                                // read, under their original names.
                                zipStream.PutNextEntry(zSig.FileName);
                                byte[] signatureData = existingSignatures[i];
                                zipStream.Write(signatureData, 0, signatureData.Length);
                            }
                            ////////////////Новая подпись
                            zipStream.PutNextEntry(newSigName);
                            zipStream.Write(newSignature, 0, newSignature.Length);
                            foreach (var other in otherEntries)
                            {
                                zipStream.PutNextEntry(other.Filename);
                                zipStream.Write(other.Data, 0, other.Data.Length);
                            }
                        }
                        return outputStream.ToArray();
                    }
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Extract writes the decompressed bytes into the memory stream, which then has to be
        /// rewound to zero before they can be read back.
        /// </summary>
        private static byte[] Decompress(ZipFile file, ZipEntry entry)
        {
            using (var inputStream = new MemoryStream())
            {
                entry.Extract(inputStream);
                inputStream.Position = 0;
                using (var reader = new BinaryReader(inputStream))
                {
                    // Reads the declared uncompressed size; the size is cast to int, so an entry
                    // must be smaller than 2 GB.
                    return reader.ReadBytes((int)entry.UncompressedSize);
                }
            }
        }

        /// <summary>
        /// Returns the bytes of the first entry in the archive, or null when the archive has no
        /// entries.
        /// </summary>
        private static byte[] Unzip(byte[] data)
        {
            using (var memoryStream = new MemoryStream(data))
            {
                using (var zipFile = ZipFile.Read(memoryStream))
                {
                    foreach (ZipEntry entry in zipFile)
                    {
                        return Decompress(zipFile, entry);
                    }
                }
            }
            return null;
        }
    }
}
