/*
 * Gives the gateway's own names to Commands values as bytes. A Message built from a MessageAction,
 * or checked against a ReturnType, therefore carries the type id the engine uses.
 */
using TeltaRex.Engine.Enums;

namespace TeltaRex.Gateway.Communication
{
  /// <summary>
  /// The commands the gateway sends, numbered as in Commands.
  /// </summary>
  internal enum MessageAction : byte
  {
    LoadLibrary = (byte)Commands.loadLibrary,
    LoadClass = (byte)Commands.loadClass,
    CreateClassInstance = (byte)Commands.createInstance,
    InvokeMethod = (byte)Commands.invokeMethod,
    GetField = (byte)Commands.getFieldValue,
    GetStaticField = (byte)Commands.getStaticFieldValue,
    SetField = (byte)Commands.setFieldValue,
    InvokeStaticMethod = (byte)Commands.invokeStaticMethod,
    SetStaticField = (byte)Commands.setStaticFieldValue,
    DeleteReference = (byte)Commands.disposeObject,
    /// <summary>
    /// These two member names differ from the names of their Commands values; only the byte value
    /// goes on the wire.
    /// </summary>
    CachedInvokeMethodNoArgsDoubleArray = (byte)Commands.cachedInvokeMethod,
    CreateEnum = (byte)Commands.createEnum,
    CachedLoadMethodCallNoParams = (byte)Commands.invokeMethodAndCache,
  }

  /// <summary>
  /// The reply kinds the gateway checks for, numbered as in Commands.
  /// </summary>
  internal enum ReturnType : byte
  {
    LibraryReference = (byte)Commands.libraryReference,
    TypeReference = (byte)Commands.classReference,
    /// <summary>
    /// ReferenceValue is the id ResultToMessageConverter uses for objects kept by id, and ByteArray
    /// the one it uses for arrays of any element type.
    /// </summary>
    ReferenceValue = (byte)Commands.instanceReference,
    ReferencesArray = (byte)Commands.instanceReferenceArray,
    ByteArray = (byte)Commands.array,
    TypeReferenceFromBasicNameSpace = (byte)Commands.classReferenceFromBasicNameSpace,
  }
}
