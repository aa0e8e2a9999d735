/*
 * Exercises the Java bridge end to end on the JVM the shared fixture started. It covers object
 * creation, static and instance members, enums, casts to JObject subclasses, Java exceptions
 * surfacing as RalvevexException, embedded resources, and the release of Java objects when their
 * handles are collected. JavaList wraps ArrayList through JObject's protected constructors.
 * TestRegistry is picked up when Ralvevex starts in a fresh AppDomain with no Java home. All tests
 * share one JVM, so each creates its own objects.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using PrisaRel.Api;
using PrisaRel.Helpers;
using TeltaRex.ActivationService;
using TeltaRex.Api;
using Xunit;

namespace PrisaRel.Tests
{
  /// <summary>
  /// An ArrayList built through JObject's protected constructors.
  /// </summary>
  public class JavaList : JObject
  {
    /// <summary>
    /// Passes the Java class name and any constructor arguments to the base.
    /// </summary>
    public JavaList() : base("java.util.ArrayList")
    {
    }

    public JavaList(int capacity) : base("java.util.ArrayList", capacity)
    {
    }
  }

  /// <summary>
  /// Found by the registry scan when no Java home is known. With the input "reference first" it
  /// adds a reference before it activates.
  /// </summary>
  public class TestRegistry : RalvevexRegistry
  {
    /// <summary>
    /// Runs inside the new domain, so it reads "input" there and hands results back through the
    /// "refusal" and "library" domain data.
    /// </summary>
    public override void Configure(IRalvevexRegistry registry)
    {
      if ((string)AppDomain.CurrentDomain.GetData("input") == "reference first")
      {
        // Referencing before any Java home is known is the case the second InNewDomain run expects
        // to fail while loading the JVM library.
        registry.AddResourceReference("Ralvevex.Tests.sample.jar");
      }
      // The refusal is caught so the reference after it still runs.
      try
      {
        registry.Activate("you@example.com", "NO-KEY", JvmFixture.JavaHome);
      }
      catch (RalvevexException e)
      {
        AppDomain.CurrentDomain.SetData("refusal", e.Message);
      }
      // Only whether a library came back crosses the domain boundary.
      AppDomain.CurrentDomain.SetData("library", registry.AddResourceReference("Ralvevex.Tests.sample.jar") != null);
    }
  }

  [Collection("1 JVM")]
  public class JvmTests
  {
    private const string Sample = "ralvevex.tests.sample.Sample";
    private readonly JvmFixture _jvm;

    public JvmTests(JvmFixture jvm)
    {
      _jvm = jvm;
    }

    [Fact]
    public void ActivateStartsTheJvmThenTheLicenceCheckRefuses()
    {
      // The fixture caught the refusal, yet IsActivated is true and the JVM answers calls: the JVM
      // started before the licence check refused.
      Assert.Equal(RalvevexService.Refusal, _jvm.Refusal);
      Assert.True(Ralvevex.IsActivated);
      JObject list = Ralvevex.New("java.util.ArrayList");
      list.Invoke("add", "first");
      Assert.Equal(1, list.Invoke<int>("size"));
    }

    [Fact]
    public void JvmOptionsAndTheSystemClassLoaderFolderApply()
    {
      var runtime = Ralvevex.GetType("java.lang.Runtime").Invoke<JObject>("getRuntime");
      // The fixture asked for a 256 MB heap; the JVM may report somewhat less, so the range is
      // 128L << 20 = 134217728 bytes up to 256 MB.
      Assert.InRange(runtime.Invoke<long>("maxMemory"), 128L << 20, 256L << 20);
      var arguments = Ralvevex.GetType("java.lang.management.ManagementFactory").Invoke<JObject>("getRuntimeMXBean")
        .Invoke<JObject>("getInputArguments").Invoke<string>("toString");
      Assert.Contains("-XX:MaxMetaspaceSize=64m", arguments);
      // This class is found only through the folder added to the system class loader.
      Assert.Equal("system", Ralvevex.GetType("ralvevex.tests.system.SystemSample").Invoke<string>("where"));
    }

    [Fact]
    public void AClassOfAReferencedJarLoadsByName()
    {
      Assert.NotNull(_jvm.Library);
      Assert.Equal(0, Ralvevex.New(Sample).Get<int>("number"));
    }

    [Fact]
    public void StaticMembersOfAType()
    {
      JType type = Ralvevex.GetType(Sample);
      // The argument's type picks the Java overload: an int 21 gives 42, a long 21L gives 84L.
      Assert.Equal(42, type.Invoke<int>("twice", 21));
      Assert.Equal(84L, type.Invoke<long>("twice", 21L));
      // Set returns the same JType, so calls chain.
      Assert.Same(type, type.Set("label", "first").Set("label", "second"));
      Assert.Equal("second", type.Get<string>("label"));
    }

    [Fact]
    public void InstanceMembersTakeObjectsAsReferencesAndGiveArrays()
    {
      JObject sample = Ralvevex.New(Sample, 5);
      // A JObject argument is sent as a reference to its Java object: 5 + 2 = 7.
      Assert.Equal(7, sample.Invoke<int>("add", Ralvevex.New(Sample, 2)));
      Assert.Same(sample, sample.Set("number", 10));
      Assert.Equal(10, sample.Get<int>("number"));
      // A Java array comes back as object[].
      Assert.Equal(new object[] { 0, 1, 2 }, sample.Invoke<object[]>("range", 3));
    }

    [Fact]
    public void ARepeatedNoArgumentInvokeRunsTheCachedMethodEachTime()
    {
      JObject sample = Ralvevex.New(Sample, 0);
      // Each call runs next again rather than replaying the first result: 1, 2, 3.
      Assert.Equal(1, sample.Invoke<int>("next"));
      Assert.Equal(2, sample.Invoke<int>("next"));
      Assert.Equal(3, sample.Invoke<int>("next"));
      // The first call's reply carries the cache id after the references.
      Assert.Equal(2, sample.Invoke<JObject[]>("pair").Length);
      JObject[] pair = sample.Invoke<JObject[]>("pair");
      // The cached call still returns references to two distinct live objects.
      Assert.Equal(new[] { 3, 4 }, new[] { pair[0].Get<int>("number"), pair[1].Get<int>("number") });
    }

    [Fact]
    public void AnEnumConstantIsATargetAndAnArgument()
    {
      // A nested enum is named by its binary name with "$".
      JEnum green = Ralvevex.Enum(Sample + "$Color", "GREEN");
      Assert.Equal(Sample + "$Color", green.EnumName);
      Assert.Equal("GREEN", green.ValueName);
      Assert.Equal(1, green.Invoke<int>("ordinal"));
      Assert.Equal("color GREEN", Ralvevex.GetType(Sample).Invoke<string>("name", green));
    }

    [Fact]
    public void ASubclassAndACastDriveTheirJavaObject()
    {
      var list = new JavaList(4);
      list.Invoke("add", "a");
      Assert.Equal(1, list.Invoke<int>("size"));
      JObject plain = Ralvevex.New("java.util.ArrayList");
      plain.Invoke("add", "a");
      plain.Invoke("add", "b");
      // Cast wraps the same Java object, so the size counts both adds.
      Assert.Equal(2, JObject.Cast<JavaList>(plain).Invoke<int>("size"));
      // Keeps plain reachable until after the cast has been used.
      GC.KeepAlive(plain);
    }

    [Fact]
    public void ARegistryIsFoundAndConfiguredWhenNoJavaHomeIsKnown()
    {
      // With null input, TestRegistry activates first and then adds the resource; twice(4) gives 8
      // and the new list's size is 0.
      var output = JvmFixture.InNewDomain(null, () =>
      {
        // The first call builds a JObject subclass.
        var size = new JavaList().Invoke<int>("size");
        var twice = Ralvevex.GetType("ralvevex.tests.sample.Sample").Invoke<int>("twice", 4);
        AppDomain.CurrentDomain.SetData("output", new object[] {
          AppDomain.CurrentDomain.GetData("refusal"), AppDomain.CurrentDomain.GetData("library"), size, twice });
      });
      Assert.Equal(new object[] { RalvevexService.Refusal, true, 0, 8 }, output);
      // Without a Java home the reference can't start the JVM, and the scan is not run again.
      output = JvmFixture.InNewDomain("reference first", () =>
      {
        try
        {
          // Any call triggers the startup, which fails here.
          Ralvevex.GetType("ralvevex.tests.sample.Sample");
        }
        catch (RalvevexException e)
        {
          AppDomain.CurrentDomain.SetData("output", new object[] { e.Message });
        }
      });
      // This shows that the reference made before Activate tried to start the JVM with no Java
      // home.
      Assert.StartsWith("The JVM library 'lib/server/libjvm.so' could not be loaded", (string)output[0]);
    }

    [Fact]
    public void AnEmbeddedResourceIsCopiedToATemporaryFile()
    {
      // The extracted copy must match sample.jar byte for byte.
      var path = ResourcesHelper.ExtractEmbeddedResource(typeof(JvmTests).Assembly, "Ralvevex.Tests.sample.jar");
      Assert.Equal(File.ReadAllBytes(JvmFixture.SampleJar), File.ReadAllBytes(path));
    }

    [Fact]
    public void AJavaExceptionReachesTheCallerAsRalvevexException()
    {
      var thrown = Assert.Throws<RalvevexException>(() => Ralvevex.GetType(Sample).Invoke("fail", "broken"));
      // The message is the Java exception's class name, a colon and its own message.
      Assert.Equal("java.lang.IllegalStateException: broken", thrown.Message);
      thrown = Assert.Throws<RalvevexException>(() => Ralvevex.GetType("no.such.Type"));
      Assert.Equal("java.lang.ClassNotFoundException: no.such.Type", thrown.Message);
    }

    /// <summary>
    /// NoInlining keeps the new JObject confined to this frame, so no local in the test holds it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string NewSampleOid()
    {
      return Ralvevex.New(Sample).GetOid();
    }

    /// <summary>
    /// NoInlining, so the JavaList made by the cast is reachable only inside this frame.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static int CastSize(JObject source)
    {
      return JObject.Cast<JavaList>(source).Invoke<int>("size");
    }

    /// <summary>
    /// Mono scans stacks conservatively: the frames that held the handle are overwritten.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static unsafe void ClearStack()
    {
      // Zeroes 16 KB of stack so that no leftover handle keeps the dropped objects alive.
      byte* frames = stackalloc byte[16384];
      for (var i = 0; i < 16384; i++)
      {
        frames[i] = 0;
      }
    }

    [Fact]
    public void ACollectedJObjectReleasesItsJavaObject()
    {
      // Only the oid string is kept; the JObject itself is unreachable after the call.
      var oid = NewSampleOid();
      JObject list = Ralvevex.New("java.util.ArrayList");
      list.Invoke("add", "a");
      Assert.Equal(1, CastSize(list));
      ClearStack();
      GC.Collect();
      GC.WaitForPendingFinalizers();
      // After finalization the Java side no longer knows the oid, so reading its field fails.
      var thrown = Assert.Throws<RalvevexException>(() => Ralvevex.GetGateway().GetFieldValue("number", oid));
      Assert.Equal("java.lang.IllegalArgumentException: Unknown object id " + oid, thrown.Message);
      // A collected cast leaves the Java object to the handle it was cast from.
      Assert.Equal("a", list.Invoke<string>("get", 0));
    }
  }
}
