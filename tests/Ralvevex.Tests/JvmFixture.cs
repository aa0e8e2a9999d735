using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
    /// Runs the action in an AppDomain of its own, where Ralvevex starts afresh. The action reads
    /// the input with AppDomain.CurrentDomain.GetData("input") and sets "output" to what it hands
    /// back.
    /// </summary>
    public static object[] InNewDomain(string input, CrossAppDomainDelegate action)
    {
      var domain = AppDomain.CreateDomain("Ralvevex test", null, new AppDomainSetup { ApplicationBase = Folder });
      try
      {
        domain.SetData("input", input);
        domain.DoCallBack(action);
        return (object[])domain.GetData("output");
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
