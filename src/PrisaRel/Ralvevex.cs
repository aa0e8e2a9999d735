using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TeltaRex.Api;
using TeltaRex.Internal;
using TeltaRex.Internal.Configuration;
using TeltaRex.Internal.Gateway;
using TeltaRex.Internal.Gateway.Enums;
using TeltaRex.Internal.Commons;
using TeltaRex.Security;

namespace PrisaRel
{
  using PrisaRel.Api;
  /// <summary>
  /// Static entry point that owns the single gateway to the JVM. The configuration setters throw
  /// once the gateway exists.
  /// </summary>
  public static class Ralvevex
  {
    private static IGateway _gm;
    /// <summary>
    /// Defaults passed to the gateway when it is created: 64 and 512 unless SetJvmOptions changed
    /// them.
    /// </summary>
    private static int _permGenMB = 64;
    private static int _maxHeapSize = 512;
    private static string _javaHome;
    /// <summary>
    /// Jars registered before activation. They are checked against the licence in activateCore and
    /// passed to the gateway when it is created, or null is passed if there are none.
    /// </summary>
    private static List<String> _systemClassLoaderJars = new List<String>();
    private static Boolean _isActivated = false;
    /// <summary>
    /// Set while the registries configure themselves, so that their calls don't start the scan
    /// again.
    /// </summary>
    private static Boolean _configuringRegistries = false;


    /// <summary>
    /// Sets path to Ralvevex.xml configuration file. Must be called before using any other method.
    /// </summary>
    public static void SetXmlConfigPath(string path)
    {
      if (_gm != null)
      {
        throw new RalvevexException("Set XML config path method must be called before using any other Ralvevex method");
      }
      RalvevexConfiguration.SetXmlConfigPath(path);
    }

    /// <summary>
    /// Adds .Jar file or path to folder containing jars to the Ralvevex System Class Loader.
    /// All of .Jar files located directly in folder will be added.
    /// <param name="pathOrJarName">
    ///   pathOrJarName - path to the folder containing .Jars or name of .Jar file.
    /// </param>
    /// Must be called before using any other method.
    /// </summary>
    public static void AddSystemClassLoaderReference(string pathOrJarName)
    {
      if (_gm != null)
      {
        throw new RalvevexException("AddSystemClassLoaderReference method must be called before using any other Ralvevex method");
      }
      _systemClassLoaderJars.Add(pathOrJarName);
    }

    /// <summary>
    /// Returns true for already activated instance of Ralvevex, false otherwise
    /// </summary>
    public static bool IsActivated
    {
      // Reflects whether the gateway exists, not the licence result.
      get { return _gm != null; }
    }

    /// <summary>
    /// Sets proxy settings
    /// </summary>
    public static void SetProxySettings(string host, string username = null, string password = null, string addomain = null)
    {
      if (_gm != null)
      {
        throw new RalvevexException("Set proxy settings method must be called before activating Ralvevex");
      }
      ActivationClientLibrary.SetProxy(host, username, password, addomain);
    }

    /// <summary>
    /// Sets JVM Options
    /// </summary>
    public static void SetJvmOptions(int permGenMB, int maxHeapSize)
    {
      if (_gm != null)
      {
        throw new RalvevexException("Set JVM Options method must be called before activating Ralvevex");
      }
      _permGenMB = permGenMB;
      _maxHeapSize = maxHeapSize;
    }

    /// <summary>
    /// A null or empty javaHome falls back to the JAVA_HOME environment variable. initialize runs
    /// first, so an XML configuration can set the Java home and activate with its own key before
    /// the key given here is checked.
    /// </summary>
    public static void Activate(string email, string licenseKey, string javaHome)
    {
      if (string.IsNullOrEmpty(javaHome))
      {
        _javaHome = Environment.GetEnvironmentVariable("JAVA_HOME");
      }
      else
      {
        _javaHome = javaHome;
      }
    initialize();
      activateCore(email, licenseKey);


    }

    /// <summary>
    /// With a licence file, the licence is verified first and the server is asked only when
    /// verification fails. Without a file, the server is always asked. A rejected licence throws
    /// with the server's message, and every registered jar must be allowed by the licence.
    /// </summary>
    private static void activateCore(string email, string licenseKey)
    {
      // Must come before ConfigureCollector because Collect does nothing before Initialize. The
      // key is set here so it goes into every report.
      ExceptionsCollector.Initialize();
      ExceptionsCollector.SetLicense(licenseKey);
      if (ActivationClientLibrary.ExistsLicenceFile)
      {
        VerifyLicenceResult verified = ActivationClientLibrary.VerifyLicence(true);
        _isActivated = verified.IsCorrect;
        if (!verified.IsCorrect)
        {
          var activate = ActivationClientLibrary.Activate(licenseKey, "Ralvevex",
            "ralveVexTrial|ralveVex|Ralvevex", "1.0", email, "");
          _isActivated = activate.IsCorrect;
          if (!activate.IsCorrect)
          {
            throw new RalvevexException(activate.ResultMessage);
          }
        }
        // Reached only after a successful verify or activation, so the type the server confirmed
        // decides whether reporting continues.
        ConfigureCollector(ActivationClientLibrary.ServerConfirmedLicenseType);
        foreach (var jar in _systemClassLoaderJars)
        {
          // A disallowed jar clears the activated flag before throwing, even though the licence
          // itself was accepted.
          if (!ActivationClientLibrary.IsLibraryAllowed(jar))
          {
            _isActivated = false;
            throw new RalvevexException(
              "This license is restricted to specified list of Jar files. Provided jar {0} is not allowed. Allowed jars are: {1}",
              Path.GetFileNameWithoutExtension(jar), string.Join(",", ActivationClientLibrary._activatedLibraries.Select(l => l.Name).ToArray()));
          }
        }
      }
      else
      {
        var activate = ActivationClientLibrary.Activate(licenseKey, "Ralvevex",
          "ralveVexTrial|ralveVex|Ralvevex", "1.0", email, "");
        _isActivated = activate.IsCorrect;
        if (!activate.IsCorrect)
        {
          throw new RalvevexException(activate.ResultMessage);
        }
        ConfigureCollector(ActivationClientLibrary.ServerConfirmedLicenseType);
        foreach (var jar in _systemClassLoaderJars)
        {
          if (!ActivationClientLibrary.IsLibraryAllowed(jar))
          {
            _isActivated = false;
            throw new RalvevexException(
              "This license is restricted to specified list of Jar files. Provided jar {0} is not allowed. Allowed jars are: {1}",
              Path.GetFileNameWithoutExtension(jar), string.Join(",", ActivationClientLibrary._activatedLibraries.Select(l => l.Name).ToArray()));
          }
        }
      }
    }

    /// <summary>
    /// Only the trial type "ralveVexTrial" keeps reporting on and queues a trial-start entry. Any
    /// other type suspends the collector for the rest of the process, because only Suspend writes
    /// that flag.
    /// </summary>
    private static void ConfigureCollector(String confirmedLicenseType)
    {
      if (confirmedLicenseType.Equals("ralveVexTrial"))
      {
        ExceptionsCollector.Collect(new Exception("Ralvevex Trial Started: " + confirmedLicenseType));
      }
      else
      {
        ExceptionsCollector.Suspend();
      }
    }
    /// <summary>
    /// Same as passing JAVA_HOME explicitly.
    /// </summary>
    public static void Activate(string email, string licenseKey)
    {
      Activate(email, licenseKey, Environment.GetEnvironmentVariable("JAVA_HOME"));
    }


    /// <summary>
    /// Runs at the start of most public calls. It returns early only when activated and the gateway
    /// exists. Otherwise it reapplies the XML configuration, activating again from it, and creates
    /// the gateway if missing.
    /// </summary>
    private static void initialize()
    {
      if (_isActivated)
      {
        if (_gm != null)
        {
          return;
        }
      }
      if (RalvevexConfiguration.Instance.ConfigurationFound)
      {
        //configure proxy
        if (RalvevexConfiguration.Instance.ProxyHost != null)
        {
          // SetProxySettings throws RalvevexException if the gateway already exists.
          SetProxySettings(RalvevexConfiguration.Instance.ProxyHost, RalvevexConfiguration.Instance.ProxyUsername,
            RalvevexConfiguration.Instance.ProxyPassword, RalvevexConfiguration.Instance.ProxyDomain);
        }

        //configure license directory
        if (!String.IsNullOrEmpty(RalvevexConfiguration.Instance.LicenseDirectory))
        {
          ActivationClientLibrary.CustomLicDir = RalvevexConfiguration.Instance.LicenseDirectory;
        }

        //javaHome setting
        if (string.IsNullOrEmpty(RalvevexConfiguration.Instance.JavaHome))
        {
          _javaHome = Environment.GetEnvironmentVariable("JAVA_HOME");
        }
        else
        {
          _javaHome = RalvevexConfiguration.Instance.JavaHome;
        }
        //ralvevex activate
        activateCore(RalvevexConfiguration.Instance.Email, RalvevexConfiguration.Instance.LicenseKey);


      }
      // With no Java home from the argument, the XML file or the environment, every loaded
      // subclass of RalvevexRegistry is built through its public parameterless constructor and
      // configures itself. A call made from Configure before a Java home is known goes on without
      // one.
      if (string.IsNullOrEmpty(_javaHome) && !_configuringRegistries)
      {
        _configuringRegistries = true;
        //search for configuration registry
        //configure registry by search within all loaded assemblies
        foreach (var t in AppDomain.CurrentDomain.GetAssemblies().SelectMany(p => p.GetTypes()))
        {
          if (t.IsSubclassOf(typeof(RalvevexRegistry)))
          {
            var registry = (RalvevexRegistry)Activator.CreateInstance(t);
            registry.Configure(registry);
          }
        }
        _configuringRegistries = false;
      }
      // Created at most once. The jar list is copied at this point.
      if (_gm == null)
      {
        _gm = new GatewayManager(
          ConnectionType.JNI,
          _javaHome,
          _permGenMB, _maxHeapSize,
        _systemClassLoaderJars.Count > 0 ? _systemClassLoaderJars.ToArray() : null
          );
      }
    }

    /// <summary>
    /// Checks the jar against the licence, then hands the gateway a path made absolute against the
    /// current directory.
    /// </summary>
    public static JLibrary AddReference(string pathOrJarName)
    {
      initialize();
      
      if (!ActivationClientLibrary.IsLibraryAllowed(pathOrJarName))
      {
        throw new RalvevexException(
          "This license is restricted to specified list of Jar files. Provided jar {0} is not allowed. Allowed jars are: {1}", 
          Path.GetFileNameWithoutExtension(pathOrJarName),
          string.Join(",", ActivationClientLibrary._activatedLibraries.Select(l=>l.Name).ToArray()));
      }
      return _gm.LoadLibrary(Path.GetFullPath(pathOrJarName));
    }

    /// <summary>
    /// Resolves the Java class by name, then creates an instance with no arguments.
    /// </summary>
    public static JObject New(string typeName)
    {
      initialize();
      JType loadClassResult = GetType(typeName);
      return _gm.CreateInstance(loadClassResult.GetClassId());
    }

    public static JObject New(string typeName, params object[] parameters)
    {
      initialize();
      JType loadClassResult = GetType(typeName);
      return _gm.CreateInstance(parameters, loadClassResult.GetClassId());
    }
    /// <summary>
    /// The constant name is sent as the only argument, together with the enum class id.
    /// </summary>
    public static JEnum Enum(string enumTypeName, string enumValue)
    {
      initialize();
      JType loadClassResult = GetType(enumTypeName);
      return _gm.CreateEnum(new object[] { enumValue }, loadClassResult.GetClassId());
    }

    public static JType GetType(string typeName)
    {
      initialize();
      return _gm.LoadClass(typeName);
    }

    /// <summary>
    /// Throws NullReferenceException if no earlier call created the gateway.
    /// </summary>
    public static void StopJVM()
    {
      _gm.StopJVM();
    }

    /// <summary>
    /// Null until initialize has run.
    /// </summary>
    internal static IGateway GetGateway()
    {
      return _gm;
    }

  }
}
