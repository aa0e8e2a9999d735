using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Services.Protocols;
using System.Xml;
using TeltaRex.ActivationService;

namespace TeltaRex.Security
{
  /// <summary>
  /// The answer of the activation service to a verification or an activation.
  /// </summary>
  public class VerifyLicenceResult
  {
    public bool IsCorrect { get; set; }
    public string ResultMessage { get; set; }
  }

  /// <summary>
  /// A jar that the licence allows.
  /// </summary>
  public class ActivatedLibrary
  {
    public string Name { get; set; }
  }

  /// <summary>
  /// Asks the activation service about the licence and keeps what it confirmed: the licence type
  /// and the jars the licence allows. An accepted licence is kept in the licence file.
  /// </summary>
  public static class ActivationClientLibrary
  {
    private const string LicenceFileName = "ralvevex.lic";
    internal static WebProxy _proxy;
    internal static List<ActivatedLibrary> _activatedLibraries = new List<ActivatedLibrary>();

    /// <summary>
    /// The folder of the licence file; when null, a folder of the user's is used.
    /// </summary>
    public static string CustomLicDir { get; set; }

    public static string ServerConfirmedLicenseType { get; private set; }

    /// <summary>
    /// The web proxy for the service's requests, with credentials when a user name is given.
    /// </summary>
    public static void SetProxy(string host, string username, string password, string domain)
    {
      _proxy = new WebProxy(host);
      if (username != null)
      {
        _proxy.Credentials = new NetworkCredential(username, password, domain);
      }
    }

    private static string LicenceFile
    {
      get
      {
        var folder = CustomLicDir ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ralvevex");
        return Path.Combine(folder, LicenceFileName);
      }
    }

    public static bool ExistsLicenceFile
    {
      get { return File.Exists(LicenceFile); }
    }

    /// <summary>
    /// Asks the service to confirm the licence in the licence file; with updateLicenceFile the
    /// licence it confirms is written back to the file.
    /// </summary>
    public static VerifyLicenceResult VerifyLicence(bool updateLicenceFile)
    {
      var licence = File.ReadAllText(LicenceFile);
      return Ask(service => service.VerifyUser(licence), updateLicenceFile);
    }

    public static VerifyLicenceResult Activate(string licenseKey, string product, string licenceTypes, string version, string email, string additionalInfo)
    {
      return Ask(service => service.Activate(licenseKey, product, licenceTypes, version, email, additionalInfo), true);
    }

    /// <summary>
    /// The service answers with the licence, &lt;licence type="..."&gt; with a &lt;library&gt; for each
    /// allowed jar, or refuses with a SOAP fault whose message is the result message.
    /// </summary>
    private static VerifyLicenceResult Ask(Func<RalvevexService, string> request, bool save)
    {
      string licence;
      try
      {
        licence = request(new RalvevexService { Proxy = _proxy });
      }
      catch (Exception e) when (e is SoapException || e is WebException)
      {
        return new VerifyLicenceResult { IsCorrect = false, ResultMessage = e.Message };
      }
      var document = new XmlDocument();
      document.LoadXml(licence);
      ServerConfirmedLicenseType = document.DocumentElement.GetAttribute("type");
      _activatedLibraries = document.SelectNodes("/licence/library").Cast<XmlNode>()
        .Select(node => new ActivatedLibrary { Name = node.InnerText }).ToList();
      if (save)
      {
        Directory.CreateDirectory(Path.GetDirectoryName(LicenceFile));
        File.WriteAllText(LicenceFile, licence);
      }
      return new VerifyLicenceResult { IsCorrect = true, ResultMessage = "The licence is confirmed." };
    }

    /// <summary>
    /// True when the licence names no jars, else when the jar's file name without its extension
    /// is among them.
    /// </summary>
    public static bool IsLibraryAllowed(string jar)
    {
      return _activatedLibraries.Count == 0 || _activatedLibraries.Any(l => l.Name == Path.GetFileNameWithoutExtension(jar));
    }
  }
}
