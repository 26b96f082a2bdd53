/*
 * Uploads the file named by the first argument, or by the filePath setting, and prints the
 * outcome.
 */
using System;
using System.Configuration;

namespace SOAPWebHTTP
{
    internal static class StartHost
    {
        private static void Main(string[] args)
        {
            SOAPHTTPClient client = new SOAPHTTPClient();
            string file = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["filePath"];
            try
            {
                Console.WriteLine(client.Upload(file));
            }
            catch (Exception ex)
            {
                // Configuration and file-read errors thrown by the client are printed here.
                Console.WriteLine(ex.Message);
            }
        }



    }
}
