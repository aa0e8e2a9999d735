/*
 * Contract behind JLibrary, JType, JObject and Ralvevex: it loads libraries and classes, creates
 * instances and enums, calls methods, reads and writes fields, releases objects and stops the JVM.
 * Classes are addressed by int ids and objects by string oids, and the calls return untyped
 * objects that the callers cast.
 */
using System;

namespace TeltaRex.Internal
{

  using PrisaRel.Api;
  internal interface IGateway
  {
    void SetProtocol(TeltaRex.Gateway.IProtocol protocol);

    JLibrary LoadLibrary(string path);

    JType LoadClass(string className, int destLibraryId);

    JType LoadClass(string className);

    JObject CreateInstance(int destClassId);

    /// <summary>
    /// Returns only the oid, which JObject's protected constructors store instead of receiving a
    /// new JObject.
    /// </summary>
    String CreateInstanceInternal(object[] parameters, int destClassId);

    JObject CreateInstance(object[] parameters, int destClassId);

    TeltaRex.Api.JEnum CreateEnum(object[] parameters, int destClassId);

    object InvokeMethod(String methodName, String destObjectOid);

    object InvokeMethod(String methodName, object[] parameters, String destObjectOid);

    object InvokeStaticMethod(String methodName, int destClassId);

    object InvokeStaticMethod(String methodName, object[] parameters, int destClassId);

    object GetFieldValue(String fieldName, String destObjectOid);

    object SetFieldValue(String fieldName, object fieldValue, String destObjectOid);

    object GetStaticFieldValue(String fieldName, int destClassId);

    object SetStaticFieldValue(String fieldName, object fieldValue, int destClassId);

    object DisposeObject(String objectOid);

    void StopJVM();
  }
}
