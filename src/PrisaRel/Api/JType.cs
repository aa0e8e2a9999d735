using System;
namespace PrisaRel.Api
{
  using TeltaRex.Internal;

  /// <summary>
  /// Handle to a loaded Java class, identified by a numeric id. Invoke, Get and Set here reach
  /// static members, and generic results are cast directly to T.
  /// </summary>
  public class JType
  {
    private readonly int _oid;
    private readonly IGateway _gatewayManager;
    private readonly string _typeName;

    internal JType(IGateway gatewayManager, int oid, string typeName)
    {
      _oid = oid;
      _gatewayManager = gatewayManager;
      _typeName = typeName;
    }

    /// <summary>
    /// The class id that New and Enum pass to the gateway.
    /// </summary>
    internal int GetInt()
    {
      return _oid;
    }

    public T Invoke<T>(String methodName)
    {
      return (T)_gatewayManager.InvokeStaticMethod(methodName, _oid);
    }

    public T Invoke<T>(String methodName, params object[] parameters)
    {
      return (T)_gatewayManager.InvokeStaticMethod(methodName, parameters, _oid);
    }

    public void Invoke(String methodName)
    {
      _gatewayManager.InvokeStaticMethod(methodName, _oid);
    }

    public void Invoke(String methodName, params object[] parameters)
    {
      _gatewayManager.InvokeStaticMethod(methodName, parameters, _oid);
    }

    public T Get<T>(String fieldName)
    {
      return (T)_gatewayManager.GetStaticFieldValue(fieldName, _oid);
    }

    /// <summary>
    /// Returns this so Set calls can be chained.
    /// </summary>
    public JType Set(String fieldName, object value)
    {
      _gatewayManager.SetStaticFieldValue(fieldName, value, _oid);
      return this;
    }

  }
}
