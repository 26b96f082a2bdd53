namespace SOAPWebHTTP
{
    internal static class StartHost
    {
        private static void Main(string[] args)
        {
            SOAPHTTPClient client = new SOAPHTTPClient();
        }



    }
}
