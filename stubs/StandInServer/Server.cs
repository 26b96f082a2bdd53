// Stand-in for the outside servers the program talks to, which can't be had here:
//  - the reporting portal's SOAP service (ReportService.asmx, SubmitAuth), used by SOAPWebHTTP;
//  - the regulator's REST gateway ({base}/messages ...), used by RestAPIClient in torbetraDocumentsSubmitter;
//  - the models' web source: a folder of model files served over HTTP (GET /models/...).
// It listens on http://127.0.0.1:<port>/ and keeps every file it receives under its folder as <folder>/<id>/<name>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace StandInServer
{
    public class Server
    {
        public const int DefaultPort = 8765;
        public const string RestBase = "/back/rapi2";
        public const string ModelsPath = "/models/";

        private static readonly XNamespace SoapEnv = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Urn = "urn:cbr-ru:nfosoap:v1.1";

        private readonly string user;
        private readonly string password;
        private HttpListener listener;
        private Thread thread;

        // Gateway messages begun by POST {base}/messages: message id -> (file id -> file name).
        private readonly Dictionary<string, Dictionary<string, string>> messages = new Dictionary<string, Dictionary<string, string>>();

        public string Folder { get; }
        public string ModelsFolder { get; }
        public string Prefix { get; private set; }

        public Server(string folder, string modelsFolder = null, string user = "user", string password = "password")
        {
            Folder = Path.GetFullPath(folder);
            ModelsFolder = modelsFolder == null ? null : Path.GetFullPath(modelsFolder);
            this.user = user;
            this.password = password;
        }

        public void Start(int port = DefaultPort)
        {
            Directory.CreateDirectory(Folder);
            Prefix = "http://127.0.0.1:" + port + "/";
            listener = new HttpListener();
            listener.Prefixes.Add(Prefix);
            listener.Start();
            thread = new Thread(Listen) { IsBackground = true, Name = "StandInServer" };
            thread.Start();
        }

        public void Stop()
        {
            listener?.Close();
            thread?.Join(5000);
            listener = null;
        }

        private void Listen()
        {
            var l = listener;
            while (l.IsListening)
            {
                HttpListenerContext context;
                try { context = l.GetContext(); }
                catch (Exception) { return; }
                try { Handle(context); }
                catch (Exception ex) { Console.Error.WriteLine(ex); Answer(context.Response, 500, "text/plain", ex.Message); }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string path = request.Url.AbsolutePath;

            if (request.HttpMethod == "GET" && ModelsFolder != null && path.StartsWith(ModelsPath))
            {
                ServeModel(Uri.UnescapeDataString(path.Substring(ModelsPath.Length)), response);
                return;
            }

            bool soap = request.HttpMethod == "POST" && path.EndsWith("ReportService.asmx", StringComparison.OrdinalIgnoreCase);
            bool rest = path.StartsWith(RestBase + "/messages");
            if (!soap && !rest)
            {
                Answer(response, 404, "text/plain", "Not found");
                return;
            }
            if (!Authorized(request))
            {
                response.AddHeader("WWW-Authenticate", "Basic realm=\"StandInServer\"");
                Answer(response, 401, "text/plain", "Unauthorized");
                return;
            }

            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }

            if (soap)
                SubmitAuth(request.Headers["SOAPAction"], body, response);
            else
                Gateway(request.HttpMethod, path.Substring(RestBase.Length).Trim('/').Split('/'), body, response);
        }

        private bool Authorized(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ")) return false;
            try
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                return pair == user + ":" + password;
            }
            catch (FormatException) { return false; }
        }

        // SOAP SubmitAuth (a SOAP 1.1 call names its method in the SOAPAction header): name and base64 body of a file;
        // answers its new id, or a message when the file can't be taken.
        private void SubmitAuth(string soapAction, byte[] body, HttpListenerResponse response)
        {
            XElement submit;
            try
            {
                submit = XDocument.Load(new MemoryStream(body)).Descendants(Urn + "SubmitAuth").FirstOrDefault();
            }
            catch (Exception) { submit = null; }
            if (submit == null || !(soapAction ?? "").Trim('"').EndsWith("/SubmitAuth"))
            {
                Answer(response, 500, "text/xml; charset=utf-8", SoapEnvelope(new XElement(SoapEnv + "Fault",
                    new XElement("faultcode", "soap:Client"), new XElement("faultstring", "SubmitAuth request expected"))));
                return;
            }

            string name = (string)submit.Element(Urn + "name");
            string result;
            byte[] data = null;
            try { data = Convert.FromBase64String(((string)submit.Element(Urn + "body") ?? "").Trim()); }
            catch (FormatException) { }

            if (string.IsNullOrWhiteSpace(name))
                result = "Не указано имя файла";
            else if (data == null || data.Length == 0)
                result = "Файл пуст или передан не в кодировке base64";
            else
            {
                string id = Guid.NewGuid().ToString();
                Keep(id, name, data);
                result = id;
            }

            Answer(response, 200, "text/xml; charset=utf-8", SoapEnvelope(
                new XElement(Urn + "SubmitAuthResponse", new XElement(Urn + "SubmitAuthResult", result))));
        }

        private static string SoapEnvelope(XElement content)
        {
            return new XDocument(new XElement(SoapEnv + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", SoapEnv),
                new XElement(SoapEnv + "Body", content))).ToString();
        }

        // REST gateway: POST messages (begin), PUT messages/{id}/{fileId} (file bytes), POST messages/{id} (complete).
        private void Gateway(string method, string[] parts, byte[] body, HttpListenerResponse response)
        {
            var json = new JavaScriptSerializer();
            lock (messages)
            {
                if (method == "POST" && parts.Length == 1)
                {
                    Dictionary<string, object> session;
                    try { session = json.DeserializeObject(Encoding.UTF8.GetString(body)) as Dictionary<string, object>; }
                    catch (Exception) { session = null; }
                    object[] files = null;
                    if (session != null && session.TryGetValue("Files", out object f)) files = f as object[];
                    if (files == null || files.Length == 0 || files.Any(x => !(x is Dictionary<string, object> d) || !(d.TryGetValue("Name", out object n) && n is string)))
                    {
                        Answer(response, 400, "text/plain", "Files with names expected");
                        return;
                    }

                    string messageId = Guid.NewGuid().ToString();
                    var ids = new Dictionary<string, string>();
                    var answerFiles = new List<object>();
                    foreach (Dictionary<string, object> file in files)
                    {
                        string fileId = Guid.NewGuid().ToString();
                        ids[fileId] = (string)file["Name"];
                        answerFiles.Add(new Dictionary<string, object> { { "Id", fileId }, { "Name", file["Name"] } });
                    }
                    messages[messageId] = ids;
                    Keep(messageId, "message.json", body);

                    var answer = new object[] { new Dictionary<string, object> { { "Id", messageId }, { "Files", answerFiles } } };
                    Answer(response, 200, "application/json; charset=utf-8", json.Serialize(answer));
                }
                else if (method == "PUT" && parts.Length == 3)
                {
                    if (!messages.TryGetValue(parts[1], out var ids) || !ids.TryGetValue(parts[2], out string name))
                    {
                        Answer(response, 404, "text/plain", "Unknown message or file");
                        return;
                    }
                    Keep(parts[1], name, body);
                    Answer(response, 201, "application/json; charset=utf-8", "{}");
                }
                else if (method == "POST" && parts.Length == 2)
                {
                    if (!messages.ContainsKey(parts[1]))
                    {
                        Answer(response, 404, "text/plain", "Unknown message");
                        return;
                    }
                    Answer(response, 200, "application/json; charset=utf-8", json.Serialize(new Dictionary<string, object> { { "Id", parts[1] }, { "Status", "Sent" } }));
                }
                else
                    Answer(response, 405, "text/plain", "Method not allowed");
            }
        }

        // Keeps a received file as <folder>/<id>/<file name without its directories>.
        private void Keep(string id, string name, byte[] data)
        {
            string dir = Path.Combine(Folder, id);
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, Path.GetFileName(name.Replace('\\', '/'))), data);
        }

        // Models' web source: a file of the models folder, or a folder's list of file names, one a line.
        private void ServeModel(string relative, HttpListenerResponse response)
        {
            string path = Path.Combine(ModelsFolder, relative);
            if (File.Exists(path))
                Answer(response, 200, "application/octet-stream", File.ReadAllBytes(path));
            else if (Directory.Exists(path))
                Answer(response, 200, "text/plain; charset=utf-8", string.Join("\n", Directory.GetFiles(path).Select(Path.GetFileName)));
            else
                Answer(response, 404, "text/plain", "Not found");
        }

        private static void Answer(HttpListenerResponse response, int status, string contentType, string text)
        {
            Answer(response, status, contentType, Encoding.UTF8.GetBytes(text));
        }

        private static void Answer(HttpListenerResponse response, int status, string contentType, byte[] data)
        {
            try
            {
                response.StatusCode = status;
                response.ContentType = contentType;
                response.ContentLength64 = data.Length;
                response.OutputStream.Write(data, 0, data.Length);
                response.Close();
            }
            catch (Exception) { }
        }

        // StandInServer.exe [port] [folder for received files] [models folder] [user] [password]
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            string folder = args.Length > 1 ? args[1] : "received";
            string models = args.Length > 2 && args[2] != "" ? args[2] : null;
            var server = new Server(folder, models, args.Length > 3 ? args[3] : "user", args.Length > 4 ? args[4] : "password");
            server.Start(port);
            Console.WriteLine("Stand-in server on " + server.Prefix);
            Console.WriteLine("  SOAP:  " + server.Prefix + "service-reporting-api/ReportService.asmx");
            Console.WriteLine("  REST:  " + server.Prefix + RestBase.TrimStart('/'));
            if (models != null) Console.WriteLine("  models: " + server.Prefix + ModelsPath.TrimStart('/') + " <- " + server.ModelsFolder);
            Console.WriteLine("  received files: " + server.Folder + "  (Ctrl+C to stop)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
