/*
 * Drives the CLR-side command handlers directly, with no JVM. A ClrContext holds a Counter and its
 * type under ids, and each test builds the Message the gateway would send, then checks the reply's
 * Parameters, MessageTypeId or ByRefValues. Covered: static lookup (exact, generic, by cast and
 * inherited), the error that lists available methods, explicit interface calls, cached actions
 * that replay a call, and ref arguments returned in the reply or written into the context's
 * object. IGreeter, Counter and DerivedCounter exist only as call targets.
 */
using System;
using TeltaRex.Engine.CachedActions;
using TeltaRex.Engine.CommandHandlers.InvokeMethod;
using TeltaRex.Engine.Entities;
using TeltaRex.Engine.Enums;
using TeltaRex.Engine.Infrastructure;
using TeltaRex.Gateway;
using TeltaRex.Gateway.Communication;
using TeltaRex.Internal.Engine.CommandHandlers.InvokeMethod;
using Xunit;

namespace PrisaRel.Tests
{
  /// <summary>
  /// Counter implements this explicitly, so Greet is reachable only by naming the interface.
  /// </summary>
  public interface IGreeter
  {
    string Greet(string name);
  }

  public class Counter : IGreeter
  {
    /// <summary>
    /// Next increments this, so repeated calls on the same object show whether the method really
    /// ran again.
    /// </summary>
    public int Count;

    public static int Add(int a, int b)
    {
      return a + b;
    }

    /// <summary>
    /// Pick has a generic and a plain overload with the same parameters; the message's
    /// GenericParameters decides which one runs.
    /// </summary>
    public static string Pick<T>(string value)
    {
      return typeof(T).Name + " " + value;
    }

    public static string Pick(string value)
    {
      return "plain " + value;
    }

    /// <summary>
    /// The long parameter means an int argument matches only through the cast fallback; a null name
    /// prints "nothing".
    /// </summary>
    public static string Describe(string name, long size)
    {
      return (name ?? "nothing") + " of " + size;
    }

    /// <summary>
    /// An array result, so the reply is typed as an array.
    /// </summary>
    public static int[] Pair()
    {
      return new[] { 1, 2 };
    }

    public int Next()
    {
      return ++Count;
    }

    /// <summary>
    /// A ref parameter plus returning this: the reply is a reference to the same object, and the
    /// tripled value comes back separately.
    /// </summary>
    public Counter Triple(ref int value)
    {
      value *= 3;
      return this;
    }

    string IGreeter.Greet(string name)
    {
      return "hello " + name;
    }
  }

  /// <summary>
  /// Declares nothing, so Describe is reachable through it only by inheritance.
  /// </summary>
  public class DerivedCounter : Counter
  {
  }

  public class EngineTests
  {
    /// <summary>
    /// xUnit builds a new instance per test, so every test starts with a fresh context, counter and
    /// ids.
    /// </summary>
    private readonly ClrContext _context = new ClrContext();
    private readonly Counter _counter = new Counter();
    private readonly string _counterId;
    private readonly int _typeId;

    public EngineTests()
    {
      _counterId = _context.AddObject(_counter);
      _typeId = _context.AddType(typeof(Counter));
    }

    private IResultMessage Static(params object[] parameters)
    {
      // Passes false where ACachedActionRunsTheMethodAgain passes true to get a CachedActionId in
      // the reply.
      return new InvokeStaticMethodHandler().HandleCommand(new Message((byte)Commands.invokeStaticMethod, parameters), _context, false);
    }

    [Fact]
    public void AStaticMethodIsFoundExactlyThroughGenericOverloadsOrByCastableArguments()
    {
      Assert.Equal(new object[] { 5 }, Static(_typeId, "Add", 2, 3).Parameters);
      // GenericParameters holds Int32, so Pick<Int32> runs and yields "Int32 x".
      var generic = new Message((byte)Commands.invokeStaticMethod, _typeId, "Pick", "x") { GenericParameters = new object[] { typeof(int) } };
      Assert.Equal(new object[] { "Int32 x" }, new InvokeStaticMethodHandler().HandleCommand(generic, _context, false).Parameters);
      Assert.Equal(new object[] { "plain x" }, Static(_typeId, "Pick", "x").Parameters);
      // No exact match for (Object, Int32): the one Describe takes null and an Int32 cast to Int64.
      Assert.Equal(new object[] { "nothing of 4" }, Static(_typeId, "Describe", null, 4).Parameters);
      // The same through a derived type: the cast fallback also finds inherited static methods.
      Assert.Equal(new object[] { "nothing of 4" }, Static(_context.AddType(typeof(DerivedCounter)), "Describe", null, 4).Parameters);
      var array = Static(_typeId, "Pair");
      // An array result is sent with the array message type and its elements as the parameters.
      Assert.Equal((byte)Commands.array, array.MessageTypeId);
      Assert.Equal(new object[] { 1, 2 }, array.Parameters);
    }

    [Fact]
    public void AStaticMethodThatIsNotFoundListsTheAvailableOnes()
    {
      // null is reported as Object in the signature the error names.
      var thrown = Assert.Throws<Exception>(() => Static(_typeId, "Describe", null, "x"));
      Assert.StartsWith("Static method 'Describe(Object, String)' on class 'Counter' from assembly 'Ralvevex.Tests", thrown.Message);
      Assert.Contains("Available methods are:\nInt32 Add(Int32, Int32)\n", thrown.Message);
    }

    [Fact]
    public void AnExplicitInterfaceMethodIsCalledThroughTheInterfaceNamed()
    {
      // The interface type travels as the last parameter, after the target id, name and argument.
      var message = new Message((byte)Commands.invokeExplicitInterfaceMethod, _counterId, "Greet", "bob", typeof(IGreeter));
      Assert.Equal(new object[] { "hello bob" }, new InvokeExplicitInterfaceInstanceMethodHandler().HandleCommand(message, _context).Parameters);
    }

    [Fact]
    public void ACachedActionRunsTheMethodAgain()
    {
      var message = new Message((byte)Commands.invokeMethod, _counterId, "Next");
      // Next runs once, so Count is 1, and the reply carries the id of a cached action.
      var first = new InvokeInstanceMethodHandler().HandleCommand(message, _context, true);
      Assert.Equal(new object[] { 1 }, first.Parameters);
      var action = _context.GetCachedAction(first.CachedActionId.Value);
      // Running the cached action with the same parameters calls Next again, giving 2.
      Assert.Equal(new object[] { 2 }, ((IMessage)action.Execute(_counterId, message.Parameters, _context)).Parameters);
      // Built directly, this action returns the bare value rather than a message; Next gives 3.
      Assert.Equal(3, new CachedInvokeMethodNoArgsDoubleArrayAction(typeof(Counter).GetMethod("Next"), 0).Execute(_counterId, null, _context));
    }

    [Fact]
    public void ByRefResultsComeBackOrReplaceTheContextsObject()
    {
      // Triple turns 4 into 12, which returns in ByRefValues; because it returns this, the reply
      // is an instance reference that resolves to _counter.
      var reply = new InvokeInstanceMethodHandler().HandleCommand(
        new Message((byte)Commands.invokeMethod, _counterId, "Triple", new ByRefArgument { Value = 4 }), _context, false);
      Assert.Equal((byte)Commands.instanceReference, reply.MessageTypeId);
      Assert.Same(_counter, _context.GetObject((string)reply.Parameters[0]));
      Assert.Equal(new object[] { 12 }, reply.ByRefValues);

      var numberId = _context.AddObject(5);
      var method = typeof(Counter).GetMethod("Triple");
      // With LocalObjectReference and an ObjectId, the result is written into the context's object
      // instead: 5 becomes 15.
      var local = new ByRefArgument { ObjectId = numberId, LocalObjectReference = true, Value = 5 };
      new CachedInvokeMethodAction(method, 1).Execute(_counterId, new object[] { _counterId, "Triple", local }, _context);
      Assert.Equal(15, _context.GetObject(numberId));
      // Value is set to the stored 15 so the next call starts from it: 15 times 3 stores 45.
      local.Value = 15;
      Assert.Same(_counter, new CachedInvokeMethodNoArgsDoubleArrayAction(method, 1).Execute(_counterId, new object[] { local }, _context));
      Assert.Equal(45, _context.GetObject(numberId));
    }
  }
}
