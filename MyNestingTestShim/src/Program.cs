using MyNestingClientLightApp;
using Mindscape.Raygun4Net;
using System;
using System.Collections.Specialized;
using System.Deployment.Application;
using System.Net;
using System.Web;
using System.Windows.Forms;

namespace MyNestingTestShim
{
    static class Program
    {
        private static RaygunClient _raygunClient = new RaygunClient("YOUR_RAYGUN_API_KEY");

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            Form1 form = new Form1();

            if (ApplicationDeployment.IsNetworkDeployed)
            {
                NameValueCollection collection = GetQueryStringParameters();
                if (collection != null)
                {
                    var path = collection.Get("input");
                    if (!String.IsNullOrEmpty(path))
                    {
                        form.LoadJob(path);

                        var outputFile = collection.Get("output");
                        if (!String.IsNullOrEmpty(outputFile))
                        {
                            form.ExportFilename = outputFile;
                        }
                    }
                }
            }
            else
            {
                if (args.Length > 0)
                {
                    var path = args[0];
                    form.LoadJob(path); 
                }

                if (args.Length > 1)
                {
                    var outputFile = args[1];

                    form.ExportFilename = outputFile;
                }
            }

            form.OnUserSignedIn += Form_OnUserSignedIn;
            Application.Run(form);

            Environment.ExitCode = form.ReturnCode;
            return form.ReturnCode;
        }

        private static void Form_OnUserSignedIn(string username)
        {
            _raygunClient.User = username;
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            _raygunClient.Send(e.Exception);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _raygunClient.Send(e.ExceptionObject as Exception);
        }

        static NameValueCollection GetQueryStringParameters()
        {
            NameValueCollection nvc = new NameValueCollection();
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                nvc = HttpUtility.ParseQueryString(ApplicationDeployment.CurrentDeployment.ActivationUri.Query);
            }

            return nvc;
        }
    }
}
