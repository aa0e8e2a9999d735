/*
 * Handle to a loaded Java class that sends static method calls and static field reads and writes
 * to the gateway, naming the class by the numeric id it was built with. Results come back as
 * object and are cast to T. For value types that cast is an unboxing, so T must be the exact boxed
 * type: for example, a boxed int cannot be read as long.
 */
using System;
namespace PrisaRel.Api
{
  using TeltaRex.Internal;

  public class JType
  {
    private readonly int _classId;
    private readonly IGateway _gatewayManager;
    private readonly string _typeName;

    internal JType(IGateway gatewayManager, int classId, string typeName)
    {
      _classId = classId;
      _gatewayManager = gatewayManager;
      _typeName = typeName;
    }

    /// <summary>
    /// Read by JObject's constructors and by Ralvevex when they create instances or enums of this
    /// class.
    /// </summary>
    internal int GetClassId()
    {
      return _classId;
    }

    public T Invoke<T>(String methodName)
    {
      return (T)_gatewayManager.InvokeStaticMethod(methodName, _classId);
    }

    public T Invoke<T>(String methodName, params object[] parameters)
    {
      return (T)_gatewayManager.InvokeStaticMethod(methodName, parameters, _classId);
    }

    public void Invoke(String methodName)
    {
      _gatewayManager.InvokeStaticMethod(methodName, _classId);
    }

    public void Invoke(String methodName, params object[] parameters)
    {
      _gatewayManager.InvokeStaticMethod(methodName, parameters, _classId);
    }

    public T Get<T>(String fieldName)
    {
      return (T)_gatewayManager.GetStaticFieldValue(fieldName, _classId);
    }

    /// <summary>
    /// Returns this so that several static fields can be set in one chained expression.
    /// </summary>
    public JType Set(String fieldName, object value)
    {
      _gatewayManager.SetStaticFieldValue(fieldName, value, _classId);
      return this;
    }

  }
}
