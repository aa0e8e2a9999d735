using System;

namespace TeltaRex.Internal
{

  using PrisaRel.Api;
  /// <summary>
  /// Library and class ids are ints and object ids are strings. Instance members take the string
  /// id, static members the class id.
  /// </summary>
  internal interface IGateway
  {
    void SetProtocol(TeltaRex.Gateway.IProtocol protocol);

    JLibrary LoadLibrary(string path);

    /// <summary>
    /// Looks the class up in the library with the given id.
    /// </summary>
    JType LoadClass(string className, int destLibraryId);

    JType LoadClass(string className);

    JObject CreateInstance(int destObjectOid);

    /// <summary>
    /// Returns only the new object's id, for JObject subclasses that keep their own wrapper.
    /// </summary>
    String CreateInstanceInternal(object[] parameters, int destObjectOid);

    JObject CreateInstance(object[] parameters, int destObjectOid);

    TeltaRex.Api.JEnum CreateEnum(object[] parameters, int destObjectOid);

    object InvokeMethod(String methodName, String destObjectOid);

    object InvokeMethod(String methodName, object[] parameters, String destObjectOid);

    object InvokeStaticMethod(String methodName, int destObjectOid);

    object InvokeStaticMethod(String methodName, object[] parameters, int destObjectOid);

    object GetFieldValue(String fieldName, String destObjectOid);

    object SetFieldValue(String fieldName, object fieldValue, String destObjectOid);

    object GetStaticFieldValue(String fieldName, int destObjectOid);

    object SetStaticFieldValue(String fieldName, object fieldValue, int destObjectOid);

    object DisposeObject(String objectOid);

    void StopJVM();
  }
}
