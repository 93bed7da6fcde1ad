// Stand-in for the client of the vendor's licence registration service, which is not rebuilt.
// It refuses every registration. Compiled into the WPF client only (System.ServiceModel).
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace BraviNo.CS.BraviNoHost.Common.BravinoSvc
{
    public class BraviNoServiceClient
    {
        public BraviNoServiceClient(Binding binding, EndpointAddress address)
        {
        }

        public void RegisterInstallation2(string machineIP, string mode, string email, string startDate, string endDate, string rawLicense)
        {
            throw new InvalidOperationException("The registration service is not available.");
        }
    }
}
