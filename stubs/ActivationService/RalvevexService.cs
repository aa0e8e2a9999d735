// Stand-in for the activation web service (TeltaRex.ActivationService.RalvevexService), which can't
// be reached from here. It contacts nothing and refuses every request with a message that says so:
// no key, licence file, setting or date passes it.
using System.Net;
using System.Web.Services.Protocols;

namespace TeltaRex.ActivationService
{
  public class RalvevexService
  {
    public IWebProxy Proxy { get; set; }

    public const string Refusal = "The activation service can't be reached from here: the request is refused.";

    public string Activate(string licenseKey, string product, string licenceTypes, string version, string email, string additionalInfo)
    {
      throw new SoapException(Refusal, SoapException.ServerFaultCode);
    }

    public string VerifyUser(string licence)
    {
      throw new SoapException(Refusal, SoapException.ServerFaultCode);
    }
  }
}
