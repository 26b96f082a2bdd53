/*
 * Sends a file to a SOAP service and reports the outcome as text. The file is read and
 * base64-encoded, then put with its escaped name into a SubmitAuth envelope. The envelope is
 * POSTed with Basic authentication and a SOAPAction header, and the response is reduced to a
 * status message. The constructor runs InitParameters, which reads the endpoint and credentials
 * from app settings and resolves the action once. Upload fills the packet fields that SOAPMethod
 * then reads.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace SOAPWebHTTP
{
    public class SOAPHTTPClient
    {
        public string WSDLPath { get; set; } = "";

        public string username { get; set; } = "";

        public string password { get; set; } = "";

        /// <summary>
        /// Default endpoint and action. InitParameters replaces the endpoint whenever any app
        /// setting exists, and it replaces the action through GetAction.
        /// </summary>
        private string url = "https://portal5.cbr.ru/service-reporting-api/ReportService.asmx";
        private string action = "http://www.cbr.ru/ReportService.asmx/SubmitAuth";
        private string BaseAddress = "";
        public string Method { get; set; } = "SubmitAuth";
        private string filePath = "";
        /// <summary>
        /// Set by Upload and read by CreateSoapEnvelopeSubmitAuth, so SOAPMethod called on its own
        /// sends an empty name and body.
        /// </summary>
        private string _packetName = "";
        private string _packetBody = "";
        private string auth = "";

        

        private string GetAction()
        {
            // Keeps the current action field when WSDLPath is empty or when loading or searching
            // the WSDL throws.
            string action = this.action;

            if (!string.IsNullOrEmpty(WSDLPath)) { 

                try
                {
                    var wsdlDocument = XDocument.Load(WSDLPath);
                    var wsdlNamespace = (XNamespace)"http://schemas.xmlsoap.org/wsdl/soap/";
                    // Takes the first soap:operation whose soapAction ends with Method, for
                    // example an action ending in /SubmitAuth for Method "SubmitAuth". No match
                    // leaves FirstOrDefault null, so the next call throws and the catch keeps the
                    // previous action.
                    action = wsdlDocument.Root.Descendants(wsdlNamespace + "operation")
                               .Where(el => el.Attribute("soapAction").Value.EndsWith(Method))
                               .FirstOrDefault().Attribute("soapAction").Value;

                    return action;
                }
                catch
                {
                }
                
            }

            return action;
        }
        public SOAPHTTPClient()
        {
            // The settings and action are read here, before any caller can set WSDLPath or Method.
            InitParameters();
        }


        /// <summary>
        /// Загрузить файл на портал и получить ответ сервера
        /// </summary>
        /// <param name="FileUploadPath">Путь к файлу для загрузки</param>
        public string Upload(string FileUploadPath)
        {
            if (string.IsNullOrEmpty(FileUploadPath))
                throw new Exception("Необходимо указать файл для загрузки");

            filePath = FileUploadPath;
            // Only the file name, without directories, goes into the envelope.
            _packetName = System.IO.Path.GetFileName(FileUploadPath);
            // A missing or unreadable file throws here, and the exception reaches the caller,
            // unlike request errors, which come back as text.
            byte[] binaryData = System.IO.File.ReadAllBytes(filePath);

            if (binaryData == null)
                return string.Empty;

            _packetBody = Convert.ToBase64String(binaryData);

            return SOAPMethod();

        }

        #region Единый вызов веб-метода
        /// <summary>
        /// Инициализация/считывание параметров из конфига (.exe.config)
        /// </summary>
        public void InitParameters()
        {
            try
            {
                var appSettings = ConfigurationManager.AppSettings;

                if (appSettings.Count == 0)
                {
                    Console.WriteLine("Список параметров пуст");
                }
                else
                {
                    // A missing key yields ReadSetting's placeholder text, not null.
                    BaseAddress = ReadSetting("BaseAddress");
                    url = BaseAddress;
                    username = ReadSetting("username");
                    password = ReadSetting("password");
                    filePath = ReadSetting("filePath");
                    
                }
                // Resolved once per call. Changing WSDLPath or Method later has no effect until
                // InitParameters runs again.
                action = GetAction();
                auth = UserNameAndPassword;

            }
            catch (ConfigurationErrorsException)
            {
                // Rethrows with a fixed message, so the original exception type and stack trace
                // are dropped.
                throw new Exception("Ошибка чтения параметров");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        public string SOAPMethod()
        {
            XmlDocument soapEnvelopeXml = CreateSoapEnvelopeSubmitAuth();
            HttpWebRequest webRequest = CreateWebRequest();

            return InsertSoapEnvelopeIntoWebRequest(soapEnvelopeXml, webRequest);
        }
        

        private HttpWebRequest CreateWebRequest()
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.ContentType = "text/xml;charset=\"utf-8\"";
            webRequest.Accept = "text/xml";
            webRequest.Method = "POST";
            webRequest.PreAuthenticate = true;
            webRequest.Credentials = new NetworkCredential(username, password);
            // Besides Credentials, an explicit Basic header is built with Encoding.Default. For
            // example, user "a" and password "b" give "Basic YTpi", sent on the first request
            // without waiting for a challenge.
            string authInfo = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(username+":"+password));
            webRequest.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            webRequest.Headers.Add("Authorization", authInfo);
            // The action is wrapped in double quotes inside the header value.
            webRequest.Headers.Add("SOAPAction", "\"" + action + "\"");

            return webRequest;
        }

        private XmlDocument CreateSoapEnvelopeSubmitAuth()
        {
            XmlDocument soapEnvelopeDocument = new XmlDocument();
            // Escape protects the name against characters such as & and <. The base64 body needs
            // no escaping.
            soapEnvelopeDocument.LoadXml(
                string.Format(@"<?xml version=""1.0"" encoding=""utf-8""?>
                    <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:urn=""urn:cbr-ru:nfosoap:v1.1"" >
                    <soapenv:Header/>
                    <soapenv:Body>
                      <urn:SubmitAuth>
                         <!--Optional:-->
                         <urn:name>{0}</urn:name>
                         <!--Optional:-->
                         <urn:body>{1}</urn:body>
                      </urn:SubmitAuth>
                    </soapenv:Body>
                    </soapenv:Envelope>", System.Security.SecurityElement.Escape(_packetName), _packetBody));

            return soapEnvelopeDocument;

        }
        private string InsertSoapEnvelopeIntoWebRequest(XmlDocument soapEnvelopeXml, HttpWebRequest webRequest)
        {
            string result;

            try
            {
                using (Stream stream = webRequest.GetRequestStream())
                {
                    // The envelope must be written to the request stream before GetResponse sends
                    // the request.
                    soapEnvelopeXml.Save(stream);
                }

                using (WebResponse response = webRequest.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    result = reader.ReadToEnd();
                    XmlDocument responseXml = new XmlDocument();
                    responseXml.LoadXml(result);

                    // Exactly one SubmitAuthResult holding a GUID counts as success. One holding
                    // anything else returns its text. Zero or several matching elements give the
                    // undefined-response message.
                    if (responseXml.GetElementsByTagName("SubmitAuthResult").Count == 1 && Guid.TryParse(responseXml.GetElementsByTagName("SubmitAuthResult").Item(0).InnerText, out _))
                    {
                        return "Файл передан успешно";
                    }
                    else if (responseXml.GetElementsByTagName("SubmitAuthResult").Count == 1 && !Guid.TryParse(responseXml.GetElementsByTagName("SubmitAuthResult").Item(0).InnerText, out _))
                    {
                        result = responseXml.GetElementsByTagName("SubmitAuthResult").Item(0).InnerText;
                    }
                    else
                        return "Сервер вернул неопределенный ответ";

                }
            }
            catch (Exception ex) 
            {
                // An HTTP error status, a network failure or an unparseable response all end here
                // as text, so callers get a message instead of an exception.
                return $"Ошибка: {ex.Message}";
            }

            return result;
        }
        #endregion

        #region Строка для басик-аутентификации
        private string UserNameAndPassword 
        {
            get {
                // Base64 of "username:password" in UTF-8. For ASCII credentials this matches the
                // header built in CreateWebRequest.
                return Convert.ToBase64String(Encoding.UTF8.GetBytes($"{username}:{password}"));
            }
        }
        #endregion
        #region Чтение/Запись/Из/В конфига
        private string ReadSetting(string key)
        {
            string result = "";

            try
            {
                var appSettings = ConfigurationManager.AppSettings;
                // A missing key gives a fixed placeholder string, so callers never get null.
                result = appSettings[key] ?? "Не найден";

            }
            catch (ConfigurationErrorsException)
            {
                throw new Exception("Ошибка чтения параметров");
            }

            return result;
        }
        private void AddUpdateAppSettings(string key, string value)
        {
            try
            {
                // Opens the executable's own configuration file, adds the key or overwrites its
                // value, and saves only the changes.
                var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = configFile.AppSettings.Settings;
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }
                configFile.Save(ConfigurationSaveMode.Modified);
                // Refreshing the section makes later AppSettings reads see the saved value.
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);

            }
            catch (ConfigurationErrorsException)
            {
                throw new Exception("Ошибка чтения параметров");
            }
        }

        #endregion
    }
}
