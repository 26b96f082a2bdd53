/*
 * Tests that send report packages through SessionForm and RestAPIClient to a local Server on port
 * 8766, which stores what it receives under a fresh temporary folder. Before each test the
 * constructor starts the server and points the global RestAPIServer setting at it; Dispose stops
 * it and deletes the folder. Bad gateway answers come from a one-request HttpListener on port
 * 8767, which rewrites the same global setting until the next test's constructor resets it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using StandInServer;
using torbetra.DocumentsSubmitter.Views;
using Xunit;

namespace torbetra.DocumentsSubmitter.Tests
{
    public class RestAPIClientTests : IDisposable
    {
        private const int Port = 8766;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ds-" + Guid.NewGuid());
        private readonly Server server;

        public RestAPIClientTests()
        {
            Directory.CreateDirectory(dir);
            server = new Server(Path.Combine(dir, "received"));
            server.Start(Port);
            // The setting is global, so every client made during the test reads this address.
            DSGlobal.Instance.Config.RestAPIServer = "http://127.0.0.1:" + Port + Server.RestBase;
        }

        public void Dispose()
        {
            // The server is stopped before the folder it writes into is deleted.
            server.Stop();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Each entry holds "содержимое " followed by its own name, so received bytes can be
        /// compared with what was packed.
        /// </summary>
        private string MakePackage(string name, params string[] entries)
        {
            string zip = Path.Combine(dir, name);
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                foreach (string entry in entries)
                    using (var w = new StreamWriter(archive.CreateEntry(entry).Open()))
                        w.Write("содержимое " + entry);
            return zip;
        }

        private byte[] Received(string name) =>
            File.ReadAllBytes(Directory.GetFiles(Path.Combine(dir, "received"), name, SearchOption.AllDirectories).Single());

        [Fact]
        public void SessionFormSendsAPackageWithItsTaskIdentifier()
        {
            string zip = MakePackage("pack.zip", "report.xtdd", "report.xtdd.sig");
            // The lookup key is the package file name without ".zip", and the form takes its task
            // identifier from it.
            DSGlobal.Instance.TaskIdentifiers["pack"] = new PackageInfo { TaskIdentifier = "Zadacha_130" };
            var form = new SessionForm(zip) { UserName = "user", Password = "password" };
            Assert.Equal("Zadacha_130", form.TaskIdentifier);

            // On failure, Outcome becomes the assertion message.
            Assert.True(form.Send(), form.Outcome);

            Assert.Equal(Encoding.UTF8.GetBytes("содержимое report.xtdd"), Received("report.xtdd"));
            Assert.Equal(Encoding.UTF8.GetBytes("содержимое report.xtdd.sig"), Received("report.xtdd.sig"));
            string message = File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "received"), "message.json", SearchOption.AllDirectories).Single());
            Assert.Contains("Zadacha_130", message);
            // The message names the signed file "report.xtdd", not its ".sig" partner.
            Assert.Contains("\"SignedFile\":\"report.xtdd\"", message);
        }

        [Fact]
        public void SessionFormSendsTheHandedInReport()
        {
            byte[] report = Encoding.UTF8.GetBytes("<report/>");
            // Given bytes and a name, the form sends a single report; here the task identifier is
            // set by hand.
            var form = new SessionForm(report, "single.xtdd") { UserName = "user", Password = "password", TaskIdentifier = "T1" };
            Assert.True(form.Send(), form.Outcome);
            Assert.Equal(report, Received("single.xtdd"));
        }

        [Fact]
        public void ErrorsOfTheGatewayReachTheCaller()
        {
            string zip = MakePackage("bad.zip", "a.xtdd");
            var wrong = new SessionForm(zip) { UserName = "user", Password = "wrong" };
            Assert.False(wrong.Send());
            // A rejected login does not throw: Send returns false and the gateway's status text
            // ends up in Outcome.
            Assert.Contains("Unauthorized", wrong.Outcome);

            Assert.Equal("Ошибка при разборе ответа сервера", UploadAgainst("not json", zip).Message);
            // The gateway asks for a file that the package does not contain.
            Assert.Equal("Запрошенный шлюзом файл не существует missing.xtdd",
                UploadAgainst("[{\"Id\":\"1\",\"Files\":[{\"Id\":\"f\",\"Name\":\"missing.xtdd\"}]}]", zip).Message);
        }

        // A gateway that answers the session's first request with the given body.
        private static Exception UploadAgainst(string answer, string zip)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8767/");
            listener.Start();
            // The thread answers exactly one request and then ends. Join waits at most five
            // seconds, so the test cannot hang if the client never calls.
            var serving = new Thread(() =>
            {
                var context = listener.GetContext();
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            serving.Start();
            DSGlobal.Instance.Config.RestAPIServer = "http://127.0.0.1:8767";
            try
            {
                // ThrowsAny also accepts derived exception types, and it returns the exception so
                // its message can be checked.
                return Assert.ThrowsAny<Exception>(() => new RestAPIClient("user", "password").UploadFile(zip, "T"));
            }
            finally
            {
                serving.Join(5000);
                listener.Close();
            }
        }
    }
}
