/*
 * Each test starts a local Server that files what it receives under a fresh temp folder, then runs
 * the built SOAPWebHTTP.exe on one file as a separate process. It checks both the line the program
 * prints and what the server kept. The constructor has the server listening before any test body
 * calls RunProgram. Dispose stops it and deletes the folder, so every test begins with nothing
 * received.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using StandInServer;
using Xunit;

namespace SOAPWebHTTP.Tests
{
    // Tests that take the stand-in server's port 8765 (the port the programs' shipped settings name) run one at a time.
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class StandInPort
    {
        public const string Name = "Stand-in server on port 8765";
    }

    [Collection(StandInPort.Name)]
    public class SOAPWebHTTPTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the Guid gives every test its own folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "soapwebhttp-" + Guid.NewGuid());
        private readonly Server server;

        public SOAPWebHTTPTests()
        {
            server = new Server(Path.Combine(dir, "received"));
            // The program is not told a port, so the server must listen on the one its settings
            // name.
            server.Start(Server.DefaultPort);
        }

        public void Dispose()
        {
            server.Stop();
            // The recursive delete also takes out the server's received subfolder.
            Directory.Delete(dir, true);
        }

        // Runs SOAPWebHTTP.exe with the file, as a user starts it, and returns what it prints.
        private static string RunProgram(string file)
        {
            // Walks up from the test binaries to the folder holding the solution file, then builds
            // the program's output path from there.
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "torbetra.slnx"))) root = root.Parent;
            // If both Debug and Release builds exist, the one written last is run; First throws
            // when neither exists.
            string exe = new[] { "Debug", "Release" }
                .Select(c => Path.Combine(root.FullName, "SOAPWebHTTP", "bin", c, "SOAPWebHTTP.exe"))
                .Where(File.Exists).OrderByDescending(File.GetLastWriteTimeUtc).First();

            // Outside Windows the exe runs through mono, with the exe path as mono's first quoted
            // argument. The file path is quoted so a name with spaces stays one argument.
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            var start = new ProcessStartInfo(windows ? exe : "mono", (windows ? "" : "\"" + exe + "\" ") + "\"" + file + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
                WorkingDirectory = Path.GetDirectoryName(exe),
            };
            using (var process = Process.Start(start))
            {
                // All output is read before waiting, so the program never blocks on a full output
                // pipe.
                string output = process.StandardOutput.ReadToEnd();
                // The test fails rather than hangs if the program runs past 60 seconds.
                Assert.True(process.WaitForExit(60000));
                return output.Trim();
            }
        }

        [Fact]
        public void ProgramSubmitsFileToPortal()
        {
            // 3000 bytes of i*7 truncated to a byte (i=37 gives 259, kept as 3) cover non-text
            // values, so any text re-encoding on the way shows in the byte comparison.
            byte[] data = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            string file = Path.Combine(dir, "отчет.xtdd");
            File.WriteAllBytes(file, data);

            Assert.Equal("Файл передан успешно", RunProgram(file));

            // Exactly one file of that Cyrillic name must exist anywhere under the server folder,
            // subfolders included.
            string kept = Assert.Single(Directory.GetFiles(server.Folder, "отчет.xtdd", SearchOption.AllDirectories));
            Assert.Equal(data, File.ReadAllBytes(kept));
        }

        [Fact]
        public void PortalNonGuidAnswerIsPrinted()
        {
            // An empty file goes as an empty body, which the portal refuses with a message instead of an id.
            string file = Path.Combine(dir, "пустой.xtdd");
            File.WriteAllBytes(file, new byte[0]);

            Assert.Equal("Файл пуст или передан не в кодировке base64", RunProgram(file));
            // A refused upload must leave no file behind.
            Assert.Empty(Directory.GetFiles(server.Folder, "*", SearchOption.AllDirectories));
        }
    }
}
