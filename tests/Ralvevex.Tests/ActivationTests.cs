/*
 * Tests the activation path against a service that refuses every request. The refusal reaches
 * callers as a RalvevexException even when a licence file exists. An XML config file supplies the
 * proxy, licence folder, Java home and key before activation. The licence's jar list gates
 * references, settings throw once the gateway exists, and the log signature matches a known HMAC
 * vector. The XML cases run in a fresh AppDomain through JvmFixture.InNewDomain, so Ralvevex's
 * static state starts empty there, and their results come back as an object array.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using PrisaRel.Api;
using TeltaRex.ActivationService;
using TeltaRex.Internal.Commons;
using TeltaRex.Security;
using Xunit;

namespace PrisaRel.Tests
{
  /// <summary>
  /// Shares JvmFixture, whose constructor has already run Activate, so the gateway exists before
  /// any test here; SettingsThrowOnceTheGatewayExists depends on that.
  /// </summary>
  [Collection("1 JVM")]
  public class ActivationTests
  {
    /// <summary>
    /// A new GUID-named folder under the temp path, so no two tests share a licence or XML file.
    /// </summary>
    private static string TemporaryFolder()
    {
      var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
      Directory.CreateDirectory(folder);
      return folder;
    }

    [Fact]
    public void WithALicenceFileTheServiceRefusesToo()
    {
      var folder = TemporaryFolder();
      File.WriteAllText(Path.Combine(folder, "ralvevex.lic"), "<licence type=\"ralveVex\" />");
      // CustomLicDir is static, so the finally block puts it back to null and later tests use the
      // default folder again.
      ActivationClientLibrary.CustomLicDir = folder;
      try
      {
        Assert.True(ActivationClientLibrary.ExistsLicenceFile);
        // The service's message passes through Activate unchanged as the exception's message.
        var thrown = Assert.Throws<RalvevexException>(() => Ralvevex.Activate("you@example.com", "NO-KEY", JvmFixture.JavaHome));
        Assert.Equal(RalvevexService.Refusal, thrown.Message);
      }
      finally
      {
        ActivationClientLibrary.CustomLicDir = null;
      }
    }

    /// <summary>
    /// Runs Activate in a new AppDomain with the XML file's path as input. Only the catch block
    /// sets "output", so an Activate that did not throw would hand back null.
    /// </summary>
    private static object[] ActivateWithXml(string xml)
    {
      var path = Path.Combine(TemporaryFolder(), "ralvevex.xml");
      File.WriteAllText(path, xml);
      return JvmFixture.InNewDomain(path, () =>
      {
        Ralvevex.SetXmlConfigPath((string)AppDomain.CurrentDomain.GetData("input"));
        try
        {
          // The expected output records "XML-KEY" and /opt/java, so the XML file's values win over
          // this key and the null Java home.
          Ralvevex.Activate("other@example.com", "ARGUMENT-KEY", null);
        }
        catch (Exception e)
        {
          // The fields are private statics, read by reflection after the failure.
          var flags = BindingFlags.NonPublic | BindingFlags.Static;
          AppDomain.CurrentDomain.SetData("output", new object[] {
            e.GetType().Name, e.Message, Ralvevex.IsActivated,
            ActivationClientLibrary._proxy?.Address.ToString(), ((NetworkCredential)ActivationClientLibrary._proxy?.Credentials)?.UserName,
            ActivationClientLibrary.CustomLicDir, typeof(Ralvevex).GetField("_javaHome", flags).GetValue(null),
            typeof(ExceptionsCollector).GetField("_licenseKey", flags).GetValue(null) });
        }
      });
    }

    [Fact]
    public void TheXmlFileIsAppliedAndActivatesWithItsKey()
    {
      var output = ActivateWithXml(
        "<ralvevex><activation><email>xml@example.com</email><licensekey>XML-KEY</licensekey>" +
        "<proxy><host>http://127.0.0.1:3128</host><username>proxy-user</username></proxy></activation>" +
        "<settings><javahome>/opt/java</javahome><licenseDirectory>/tmp/licences</licenseDirectory></settings></ralvevex>");
      // WebProxy keeps the host as a Uri, whose text gains a trailing slash; IsActivated stays
      // false in this domain.
      Assert.Equal(new object[] {
        "RalvevexException", RalvevexService.Refusal, false,
        "http://127.0.0.1:3128/", "proxy-user", "/tmp/licences", "/opt/java", "XML-KEY" }, output);
    }

    [Fact]
    public void AnXmlFileWithoutALicenceKeyFails()
    {
      var output = ActivateWithXml(
        "<ralvevex><activation><email>xml@example.com</email></activation><settings><javahome>/opt/java</javahome></settings></ralvevex>");
      // With no licensekey element the failure is a NullReferenceException, not a
      // RalvevexException.
      Assert.Equal("NullReferenceException", output[0]);
    }

    [Fact]
    public void TheLicencesJarListIsEnforced()
    {
      // An empty jar list allows every jar.
      Assert.True(ActivationClientLibrary.IsLibraryAllowed("any.jar"));
      ActivationClientLibrary._activatedLibraries.Add(new ActivatedLibrary { Name = "sample" });
      try
      {
        // Folder and extension are stripped before comparing, so "/libs/sample.jar" matches
        // "sample".
        Assert.True(ActivationClientLibrary.IsLibraryAllowed("/libs/sample.jar"));
        Assert.False(ActivationClientLibrary.IsLibraryAllowed("other.jar"));
        // AddReference applies the same check and names the stripped jar and the allowed names in
        // its message.
        var thrown = Assert.Throws<RalvevexException>(() => Ralvevex.AddReference("other.jar"));
        Assert.Equal("This license is restricted to specified list of Jar files. Provided jar other is not allowed. Allowed jars are: sample", thrown.Message);
      }
      finally
      {
        // Clearing the shared static list lifts the restriction for the tests that follow.
        ActivationClientLibrary._activatedLibraries.Clear();
      }
    }

    [Fact]
    public void SettingsThrowOnceTheGatewayExists()
    {
      Assert.Throws<RalvevexException>(() => Ralvevex.SetJvmOptions(64, 512));
      Assert.Throws<RalvevexException>(() => Ralvevex.SetProxySettings("http://127.0.0.1:3128"));
      Assert.Throws<RalvevexException>(() => Ralvevex.AddSystemClassLoaderReference("more.jar"));
      Assert.Throws<RalvevexException>(() => Ralvevex.SetXmlConfigPath("other.xml"));
    }

    /// <summary>
    /// BuildSignature takes its key as base64 text, so the ASCII key bytes are encoded first.
    /// </summary>
    [Fact]
    public void TheLogSignatureIsTheBase64HmacSha256OfTheMessage()
    {
      // RFC 4231, test case 2: key "Jefe".
      Assert.Equal("W9zBRr9gdU5qBCQmCJV1x1oAPwidJzmDnexYuWTsOEM=",
        AzureLogger.BuildSignature("what do ya want for nothing?", Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("Jefe"))));
    }
  }
}
