using System;
using PrisaRel.Api;
using TeltaRex.Internal;
using TeltaRex.Internal.Gateway;

namespace PrisaRel.Api
{
  /// <summary>
  /// Handle to a Java object, identified on the gateway by a string id. Results of Invoke and Get
  /// are cast straight to T, so a boxed value must match T exactly.
  /// </summary>
  public class JObject
  {
    private String _oid;
    private IGateway _gatewayManager;
    /// <summary>
    /// Set by Cast: the handle that owns the Java object, kept alive as long as this one.
    /// </summary>
    private JObject _source;

    internal JObject(IGateway gatewayManager, String oid)
    {
      _oid = oid;
      _gatewayManager = gatewayManager;
    }

    /// <summary>
    /// The gateway is read after GetType has run initialize, which creates it when missing.
    /// </summary>
    protected JObject(String typeName)
    {
      JType loadClassResult = Ralvevex.GetType(typeName);
      _gatewayManager = Ralvevex.GetGateway();
      _oid = _gatewayManager.CreateInstanceInternal(new object[] { }, loadClassResult.GetClassId());
    }

    protected JObject(String typeName, params object[] parameters)
    {
      JType loadClassResult = Ralvevex.GetType(typeName);
      _gatewayManager = Ralvevex.GetGateway();
      _oid = _gatewayManager.CreateInstanceInternal(parameters, loadClassResult.GetClassId());
    }

    internal String GetOid()
    {
      return _oid;
    }

    public T Invoke<T>(String methodName)
    {
      return (T)_gatewayManager.InvokeMethod(methodName, _oid);
    }

    public void Invoke(String methodName)
    {
      _gatewayManager.InvokeMethod(methodName, _oid);
    }

    public void Invoke(String methodName, params object[] parameters)
    {
      _gatewayManager.InvokeMethod(methodName, parameters, _oid);
    }

    public T Invoke<T>(String methodName, params object[] parameters)
    {
      return (T)_gatewayManager.InvokeMethod(methodName, parameters, _oid);
    }

    public T Get<T>(String fieldName)
    {
      return (T)_gatewayManager.GetFieldValue(fieldName, _oid);
    }

    /// <summary>
    /// Returns this so Set calls can be chained.
    /// </summary>
    public JObject Set(String fieldName, object value)
    {
      _gatewayManager.SetFieldValue(fieldName, value, _oid);
      return this;
    }
    /// <summary>
    /// Builds T through its public parameterless constructor, then points it at the same Java
    /// object and gateway as the source, which goes on releasing that object.
    /// </summary>
    public static T Cast<T>(JObject source) where T : JObject
    {
      T derived = (T)Activator.CreateInstance(typeof(T));
      derived._oid = source.GetOid();
      derived._gatewayManager = source._gatewayManager;
      derived._source = source;
      return derived;
    }

    /// <summary>
    /// Releases the Java object when the handle is collected, unless the handle is a cast or its
    /// constructor failed. This runs on the finalizer thread.
    /// </summary>
    ~JObject()
    {
      if (_source == null && _oid != null)
      {
        _gatewayManager.DisposeObject(_oid);
      }
    }
  }
}
