// Stand-in for ClickOnce's System.Deployment.Application.ApplicationDeployment, which Mono lacks:
// the program counts as network deployed when the environment variable MYNESTING_ACTIVATION_URI
// holds an activation address, such as file:///start?input=job.xml&output=result.xml.
using System;

namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        private const string ActivationUriVariable = "MYNESTING_ACTIVATION_URI";

        public static bool IsNetworkDeployed
        {
            get { return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(ActivationUriVariable)); }
        }

        public static ApplicationDeployment CurrentDeployment
        {
            get { return new ApplicationDeployment(); }
        }

        public Uri ActivationUri
        {
            get { return new Uri(Environment.GetEnvironmentVariable(ActivationUriVariable)); }
        }
    }
}
