/*
 * Uploads one file, or every entry of a .zip archive, to a REST server using basic authentication.
 * UploadFile builds two lists: metadata records that are posted as JSON to /messages, and the raw
 * entries whose bytes are sent later. The server's reply gives a message id and the files it
 * wants. Each wanted file is sent by PUT, matched to a stored entry by case-insensitive name, and
 * a final POST to /messages/{id} closes the message. Any unexpected status or unreadable reply
 * throws an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using torbetra.ElectroSignature;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Deserializers;

namespace torbetra.DocumentsSubmitter {
	class RestAPIClient {
		private string taskID;
		private string restAPIServer;
		private string baseAddress;
		private string username;
		private string password;
		/// <summary>
		/// Created in StartSession and reused by SendFile and CompleteSession, so those two can
		/// only run after it exists.
		/// </summary>
		RestClient client;

		/// <summary>
		/// Holds the bytes that SendFile looks up by name, while filesForUpload holds the metadata
		/// sent in the first request.
		/// </summary>
		private List<ZipEntryData> zipEntries;
		private List<PackageFile> filesForUpload;

		// Connection type
		private const string HTTP = "http";

		public RestAPIClient(string username, string password) {
			this.username = username;
			this.password = password;

			restAPIServer = DSGlobal.Instance.Config.RestAPIServer;
		}
		
		/// <summary>
		/// Order matters: StartSession reads taskID and both lists set before it, and exceptions
		/// from any step reach the caller.
		/// </summary>
		public void UploadFile(string filename, string taskID) {
			this.taskID = taskID;
			
			CreateUploadFileData(filename);

			StartSession();
		}

		private void CreateUploadFileData(string filename) {

			baseAddress = restAPIServer;
			filesForUpload = new List<PackageFile>();

			// The extension test ignores case, so "Pack.ZIP" is treated as an archive.
			if (!filename.ToLower().EndsWith(".zip")) {
				AddSingleFileForUpload(filename);
			} else {
				zipEntries = ElectroSignatureEngine.LoadArchiveData(filename);

				foreach (ZipEntryData entry in zipEntries) {
					PackageFile pf = null;

					// Если это файл сигнатуры
					if (entry.Filename.ToLower().EndsWith(".sig")) {
						pf = new SignatureFile();
						pf.FileType = "Sign";
						((SignatureFile)pf).SignedFile = entry.Filename.Substring(0, entry.Filename.Length - ".sig".Length); // пишем имя подписанного файла
					} else {
						pf = new PackageFile();
						// The type is chosen by inspecting the entry's bytes, not its name.
						pf.FileType = ElectroSignatureEngine.SourceContainsPowerOfAttorney(entry.Data) ? "PowerOfAttorney" : "Document";
					}

					pf.Name = entry.Filename;
					pf.Size = entry.Data.Length;
					pf.RepositoryType = HTTP;
					pf.Encrypted = entry.Filename.ToLower().EndsWith(".enc");

					filesForUpload.Add(pf);
				}
			}
		}

		private void AddSingleFileForUpload(string filename) {
			baseAddress = restAPIServer;
			zipEntries = new List<ZipEntryData>();
			ZipEntryData entry = new ZipEntryData();
			PackageFile pf = new PackageFile();

			entry.Filename = filename;
			// The whole file is read into memory, and its path as passed becomes the name that the
			// server must send back for SendFile to find it.
			entry.Data = File.ReadAllBytes(filename);
			pf.Name = filename;
			pf.Size = entry.Data.Length;
			pf.FileType = "Document";
			pf.RepositoryType = HTTP;
			pf.Encrypted = filename.ToLower().EndsWith(".enc");

			zipEntries.Add(entry);
			filesForUpload.Add(pf);
		}

		private void StartSession() {
			client = new RestClient(baseAddress);
			client.Authenticator = new HttpBasicAuthenticator(username, password);

			string messageId;
			JsonArray fileArray;

			RestRequest request = new RestRequest("/messages", Method.POST);
			request.AddHeader("Content-Type", "application/json");
			request.AddHeader("Accept", "application/json");

			request.AddJsonBody(new InitSessionBody() { Task = taskID, Files = filesForUpload });

			IRestResponse response = client.Execute(request);
			JsonDeserializer deserializer = new JsonDeserializer();

			if (response.StatusCode == HttpStatusCode.OK) {
				try {
					// Only the first element of the returned array is used, and an empty array, a
					// missing key or a non-array "Files" value all become the same generic
					// exception.
					var message = deserializer.Deserialize<List<Dictionary<string, Object>>>(response)[0]; // десериализируем в список, и берем первый элемент

					messageId = message["Id"].ToString();
					fileArray = (JsonArray)message["Files"];
				} catch (Exception) {
					throw new Exception("Ошибка при разборе ответа сервера");
				}
			} else {
				// The transport error is preferred, and the HTTP status text is used when there is
				// none.
				throw new Exception(response.ErrorMessage != null ? response.ErrorMessage : response.StatusDescription);
			}

			// The server's list, not filesForUpload, decides what is sent, one PUT at a time, and
			// the message is closed only after every PUT succeeds.
			foreach (Dictionary<string, Object> item in fileArray) {
				// Server id for file
				string fileId = item["Id"].ToString();
				// Original file name
				string filename = item["Name"].ToString();

				SendFile(filename, messageId, fileId);
			}

			CompleteSession(messageId);
		}

		private void SendFile(string filename, string messageId, string fileId) {
			RestRequest request = new RestRequest(string.Format("/messages/{0}/{1}", messageId, fileId), Method.PUT);
			request.AddHeader("Accept", "application/json, application/soap+xml");
			request.AddHeader("Content-Type", "application/octet-stream");

			bool fileExists = false;

			foreach (ZipEntryData file in zipEntries) {
				if (file.Filename.ToLower() == filename.ToLower()) {
					fileExists = true;
					request.AddParameter("", file.Data, ParameterType.RequestBody);
					// The body goes in one piece, so a 500-byte file gives "bytes 0-499/500".
					request.AddHeader("Content-Range", string.Format("bytes 0-{0}/{1}", file.Data.Length - 1, file.Data.Length));
					break;
				}
			}

			if (!fileExists) throw new Exception(string.Format("Запрошенный шлюзом файл не существует {0}", filename));

			IRestResponse response = client.Execute(request);

			// Each PUT must return 201 Created.
			if (response.StatusCode != HttpStatusCode.Created) {
				throw new Exception(response.ErrorMessage != null ? response.ErrorMessage : response.StatusDescription);
			}
		}
		
		private void CompleteSession(string messageId) {
			// A bodiless POST to the message path finalizes it and must return 200.
			RestRequest request = new RestRequest(string.Format("/messages/{0}", messageId), Method.POST);
			IRestResponse response = client.Execute(request);

			if (response.StatusCode != HttpStatusCode.OK) {
				throw new Exception(response.ErrorMessage != null ? response.ErrorMessage : response.StatusDescription);
			}
		}
	}

	class PackageFile {

		public string Name {
			get;
			set;
		}

		public bool Encrypted {
			get;
			set;
		}

		public string FileType {
			get;
			set;
		}

		public string RepositoryType {
			get;
			set;
		}

		public int Size {
			get;
			set;
		}
	}

	/// <summary>
	/// Adds the name of the file that this signature belongs to.
	/// </summary>
	class SignatureFile : PackageFile {

		public string SignedFile {
			get;
			set;
		}
	}

	/// <summary>
	/// Serialized as the JSON body of the first request.
	/// </summary>
	struct InitSessionBody {
		public string Task {
			get;
			set;
		}

		public List<PackageFile> Files {
			get;
			set;
		}
	}


}
