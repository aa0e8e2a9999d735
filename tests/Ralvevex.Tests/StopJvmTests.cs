using PrisaRel.Api;
using Xunit;

namespace PrisaRel.Tests
{
  /// <summary>
  /// Runs after the JVM collection: the JVM can't be started again in this process.
  /// </summary>
  [Collection("2 Stop")]
  public class StopJvmTests
  {
    [Fact]
    public void StopJvmDestroysTheJvm()
    {
      try
      {
        Ralvevex.Activate("you@example.com", "NO-KEY", JvmFixture.JavaHome);
      }
      catch (RalvevexException)
      {
      }
      var oid = Ralvevex.New("java.util.ArrayList").GetOid();
      Ralvevex.StopJVM();
      // Disposal is skipped once the JVM has stopped; any other call fails.
      Assert.Null(Ralvevex.GetGateway().DisposeObject(oid));
      var thrown = Assert.Throws<RalvevexException>(() => Ralvevex.New("java.util.ArrayList"));
      Assert.Equal("The JVM is not running.", thrown.Message);
    }
  }
}
