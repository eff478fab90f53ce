// Stand-in for Mindscape.Raygun4Net's RaygunClient, the crash-report service's client, which no
// registry serves: it writes each report, with the signed-in user's name, to standard error.
using System;

namespace Mindscape.Raygun4Net
{
    public class RaygunClient
    {
        private string _apiKey;

        public RaygunClient(string apiKey)
        {
            _apiKey = apiKey;
        }

        public string User { get; set; }

        public void Send(Exception exception)
        {
            Console.Error.WriteLine("Crash report (user: {0}): {1}", User ?? "", exception);
        }
    }
}
