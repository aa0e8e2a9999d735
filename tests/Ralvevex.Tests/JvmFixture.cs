using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PrisaRel;
using PrisaRel.Api;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("PrisaRel.Tests.ByName", "Ralvevex.Tests")]

namespace PrisaRel.Tests
{
  /// <summary>
  /// One JVM per process: the JVM collection starts it behind the refused Activate, and the Stop
  /// collection, which destroys it, runs after it (collections run in the order of their names).
  /// </summary>
  public class JvmFixture
  {
    public static readonly string JavaHome = typeof(JvmFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
      .Single(a => a.Key == "JavaHome").Value;
    public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
    public static readonly string SampleJar = Path.Combine(Folder, "sample.jar");

    public string Refusal { get; private set; }
    public JLibrary Library { get; private set; }

    public JvmFixture()
    {
      Ralvevex.SetJvmOptions(64, 256);
      Ralvevex.AddSystemClassLoaderReference(Path.Combine(Folder, "system"));
      try
      {
        Ralvevex.Activate("you@example.com", "NO-KEY", JavaHome);
      }
      catch (RalvevexException e)
      {
        Refusal = e.Message;
      }
      Library = Ralvevex.AddReference(SampleJar);
    }

    /// <summary>
    /// Runs the action in an AppDomain of its own, where Ralvevex starts afresh; it hands results
    /// back with AppDomain.CurrentDomain.SetData. Returns the domain's data for the given names.
    /// </summary>
    public static Dictionary<string, object> InNewDomain(CrossAppDomainDelegate action, params string[] names)
    {
      var domain = AppDomain.CreateDomain("Ralvevex test", null, new AppDomainSetup { ApplicationBase = Folder });
      try
      {
        domain.DoCallBack(action);
        return names.ToDictionary(n => n, n => domain.GetData(n));
      }
      finally
      {
        AppDomain.Unload(domain);
      }
    }
  }

  [CollectionDefinition("1 JVM")]
  public class JvmCollection : ICollectionFixture<JvmFixture>
  {
  }

  public class ByName : ITestCollectionOrderer
  {
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
    {
      return testCollections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
    }
  }
}
