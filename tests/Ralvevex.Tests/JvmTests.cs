using PrisaRel;
using PrisaRel.Api;
using TeltaRex.ActivationService;
using Xunit;

namespace PrisaRel.Tests
{
  [Collection("1 JVM")]
  public class JvmTests
  {
    private readonly JvmFixture _jvm;

    public JvmTests(JvmFixture jvm)
    {
      _jvm = jvm;
    }

    [Fact]
    public void ActivateStartsTheJvmThenTheLicenceCheckRefuses()
    {
      Assert.Equal(RalvevexService.Refusal, _jvm.Refusal);
      Assert.True(Ralvevex.IsActivated);
      JObject list = Ralvevex.New("java.util.ArrayList");
      list.Invoke("add", "first");
      Assert.Equal(1, list.Invoke<int>("size"));
    }
  }
}
