/*
 * Sends commands to a Java side through an IProtocol and turns the replies into local values such
 * as JObject, JType and JLibrary, or plain values. Each public call packs a MessageAction and a
 * wire parameter array into a Message, then calls ExecuteCommand and checks the reply's
 * MessageTypeId. Most calls pass the reply to ConvertMessageToResultObj. Instance method calls
 * with no arguments are cached: the first call asks for a cache id, and later calls with the same
 * object id and method name send only that id. The protocol is created in the constructor for JNI,
 * and SetProtocol can replace it.
 */
using PrisaRel.Api;
using TeltaRex.Api;
using TeltaRex.Engine.Enums;
using TeltaRex.Gateway;
using TeltaRex.Gateway.Communication;
using TeltaRex.Gateway.Communication.Connections.Jni;
using TeltaRex.Gateway.Communication.Protocols.BinaryStream;
using TeltaRex.Internal.Gateway.Enums;
using System;
using System.Collections.Generic;
using System.Linq;


namespace TeltaRex.Internal.Gateway
{
    class GatewayManager : IGateway
    {
        /// <summary>
        /// Every command goes through this one protocol, and StopJVM and DisposeObject also reach
        /// its Connection.
        /// </summary>
        IProtocol _protocol;

        public GatewayManager(
            ConnectionType connectionType, string javaHome, int permGenMB, int maxHeapSize, String[] systemClassLoaderJars)
        {
            // JNI is the only accepted connection type, and any other type throws before a
            // protocol exists.
            if (connectionType == ConnectionType.JNI)
            {
                _protocol = new BinaryStreamProtocol(new JniConnection(javaHome, permGenMB, maxHeapSize, systemClassLoaderJars), null, this);
            }
            else
            {
                throw new RalvevexException("Connection type '{0}' is not supported.", connectionType.ToString());
            }
        }

        public void SetProtocol(IProtocol protocol)
        {
            _protocol = protocol;
        }
        public JLibrary LoadLibrary(string path)
        {
            IMessage m = _protocol.ExecuteCommand(new Message(MessageAction.LoadLibrary, path), false);
            // Any reply type other than LibraryReference is treated as a failure and throws, and
            // on success the first reply parameter is the library id.
            if (m.MessageTypeId == (int)ReturnType.LibraryReference)
            {
                return new JLibrary(this, (int)m.Parameters[0], path);
            }
            throw new RalvevexException("Loading Java library from path '{0}' failed.", path);
        }

        /// <summary>
        /// Maps a key made of object id, method name and argument types to the cache id returned
        /// for a no-argument call. Entries are only ever added, for the life of the manager.
        /// </summary>
        private Dictionary<String, int> _cacheIds = new Dictionary<string, int>();

        public JType LoadClass(string className, int destLibraryId)
        {            
            IMessage m = _protocol.ExecuteCommand(new Message(MessageAction.LoadClass, destLibraryId, className), false);
            // A class loaded from a specific library must come back as TypeReference, and any
            // other reply type throws.
            if (m.MessageTypeId == (int)ReturnType.TypeReference)
            {
                return new JType(this, (int)m.Parameters[0], className);
            }
            throw new RalvevexException("Loading Java Class '{0}' from library with ID '{1}' failed.", className, destLibraryId);
        }

        public JType LoadClass(string className)
        {
            // An empty string in the library slot asks for a class with no library, and the reply
            // must then be TypeReferenceFromBasicNameSpace.
            IMessage m = _protocol.ExecuteCommand(new Message(MessageAction.LoadClass, "", className), false);

            if (m.MessageTypeId == (int)ReturnType.TypeReferenceFromBasicNameSpace)
            {
                return new JType(this, (int)m.Parameters[0], className);
            }
            throw new RalvevexException("Loading Java Class '{0}' failed.", className);
        }
        

        public JObject CreateInstance(int destClassId)
        {
            return this.CreateInstance(new object[] { }, destClassId);
        }

        /// <summary>
        /// This builds the same wire layout as CreateInstance but returns the new object's id as a
        /// string instead of wrapping it in a JObject.
        /// </summary>
        public string CreateInstanceInternal(object[] parameters, int destClassId)
        {
            // Wire layout is [classId, arg0, arg1, ...], so with two arguments the array has
            // length 3 and arg0 goes in slot 1.
            var wireParameters = new object[parameters.Length + 1];
            wireParameters[0] = destClassId;
            for (var i = 0; i < parameters.Length; i++)
            {
                wireParameters[i + 1] = parameters[i];
            }
            IMessage m = _protocol.ExecuteCommand(new Message(MessageAction.CreateClassInstance, wireParameters), false);
            return m.Parameters[0].ToString();
        }

        public JObject CreateInstance(object[] parameters, int destClassId)
        {
            var wireParameters = new object[parameters.Length + 1];
            wireParameters[0] = destClassId;
            for (var i = 0; i < parameters.Length; i++)
            {
                wireParameters[i + 1] = parameters[i];
            }
            IMessage m = _protocol.ExecuteCommand(new Message(MessageAction.CreateClassInstance, wireParameters), false);
            return new JObject(this, m.Parameters[0].ToString());
        }

        public JEnum CreateEnum(object[] parameters, int destClassId)
        {
            var wireParameters = new object[parameters.Length + 1];
            wireParameters[0] = destClassId;
            for (var i = 0; i < parameters.Length; i++)
            {
                wireParameters[i + 1] = parameters[i];
            }
            // The first reply parameter is cast straight to JEnum, so a reply holding anything
            // else throws InvalidCastException.
            return (JEnum)_protocol.ExecuteCommand(new Message(MessageAction.CreateEnum, wireParameters), false).Parameters[0];
        }

        public object InvokeMethod(string methodName, string destObjectOid)
        {
            return this.InvokeMethod(methodName, new object[] { }, destObjectOid);
        }

        public object InvokeMethod(string methodName, object[] parameters, string destObjectOid)
        {
            // Only calls with zero arguments take part in caching, and for any other call the key
            // stays null.
            var noArgsAction = parameters.Length == 0;
            // With no parameters the joined type list is empty, so calling "size" on object id "7"
            // gives the key "7size".
            var key = noArgsAction ? destObjectOid + methodName + String.Join("^", parameters.Select(p => p != null ? p.GetType().ToString() : "null").ToArray()) : null;

            // On a cache hit, the stored cache id goes in slot 0 ahead of any arguments, and the
            // object id and method name are not sent.
            if (key != null && _cacheIds.ContainsKey(key))
            {
                var cachedCallParameters = new object[parameters.Length + 1];
                cachedCallParameters[0] = _cacheIds[key];
                for (var i = 0; i < parameters.Length; i++)
                {
                    cachedCallParameters[i + 1] = parameters[i];
                }
                IMessage m = _protocol.ExecuteCommand(new Message(MessageAction.CachedInvokeMethodNoArgsDoubleArray, cachedCallParameters), false);
                int? noCache = null;
                return ConvertMessageToResultObj(m, ref noCache);
            }

            // Wire layout for an uncached call is [oid, methodName, arg0, ...], so two arguments
            // give an array of length 4.
            var wireParameters = new object[parameters.Length + 2];
            wireParameters[0] = destObjectOid;
            wireParameters[1] = methodName;
            for (var i = 0; i < parameters.Length; i++)
            {
                wireParameters[i + 2] = parameters[i];
            }
            IMessage reply;

            if (noArgsAction)
            {
                // A no-argument call asks the other side to resolve and cache the method, and its
                // reply can carry a cache id.
                reply = _protocol.ExecuteCommand(new Message(MessageAction.CachedLoadMethodCallNoParams, wireParameters), false);
            }
            else
            {
                reply = _protocol.ExecuteCommand(new Message(MessageAction.InvokeMethod, wireParameters), false);
            }

            int? cacheId = null;
            var result = ConvertMessageToResultObj(reply, ref cacheId);
            // A cache id of -1, or a reply type without one, leaves the cache unchanged, so the
            // next identical call is sent in full again.
            if (cacheId.HasValue && cacheId.Value != -1)
            {
                _cacheIds.Add(key, cacheId.Value);
            }

            return result;
        }

        public object InvokeStaticMethod(string methodName, int destClassId)
        {
            return this.InvokeStaticMethod(methodName, new object[] { }, destClassId);
        }

        public object InvokeStaticMethod(string methodName, object[] parameters, int destClassId)
        {

            // Static calls use the same layout as instance calls, with the class id in place of
            // the object id, and are never cached.
            var wireParameters = new object[parameters.Length + 2];
            wireParameters[0] = destClassId;
            wireParameters[1] = methodName;
            for (var i = 0; i < parameters.Length; i++)
            {
                wireParameters[i + 2] = parameters[i];
            }
            IMessage m = _protocol.ExecuteCommand(new Message(MessageAction.InvokeStaticMethod, wireParameters), false);
            int? noCache = null;
            return ConvertMessageToResultObj(m, ref noCache);
        }

        public object GetFieldValue(string fieldName, string destObjectOid)
        {
            // Field reads and writes send [target, fieldName] or [target, fieldName, value], and
            // the result goes through the same reply conversion as method calls.
            IMessage m = _protocol.ExecuteCommand(new Message(MessageAction.GetField, destObjectOid, fieldName), false);
            int? noCache = null;
            return ConvertMessageToResultObj(m, ref noCache);
        }
        public object SetFieldValue(string fieldName, object fieldValue, string destObjectOid)
        {
            IMessage m = _protocol.ExecuteCommand(new Message(MessageAction.SetField, destObjectOid, fieldName, fieldValue), false);
            int? noCache = null;
            return ConvertMessageToResultObj(m, ref noCache);
        }

        public object GetStaticFieldValue(string fieldName, int destClassId)
        {
            IMessage m = _protocol.ExecuteCommand(new Message(MessageAction.GetStaticField, destClassId, fieldName), false);
            int? noCache = null;
            return ConvertMessageToResultObj(m, ref noCache);
        }
        public object SetStaticFieldValue(string fieldName, object fieldValue, int destClassId)
        {
            IMessage m = _protocol.ExecuteCommand(new Message(MessageAction.SetStaticField, destClassId, fieldName, fieldValue), false);
            int? noCache = null;
            return ConvertMessageToResultObj(m, ref noCache);
        }

        public object DisposeObject(string objectOid)
        {
            // The delete command is sent only while the JVM is running, and the method returns
            // null either way.
            if (_protocol.Connection.IsJVMRunning())
                _protocol.ExecuteCommand(new Message(MessageAction.DeleteReference, objectOid), true);
            return null;
        }

        public void StopJVM() 
        {
            // Closing the connection stops the JVM, after which DisposeObject stops sending delete
            // commands.
            _protocol.Connection.Close();
        }

        /// <summary>
        /// Maps a reply to a return value by its MessageTypeId, checking the types in order. For
        /// the reply types that carry a cache id, that id is the last parameter, and it is stored
        /// in cacheId while the other parameters form the result. Reply types without a cache id
        /// leave cacheId as it was.
        /// </summary>
        private object ConvertMessageToResultObj(IMessage msg, ref int? cacheId)
        {
            if (msg.MessageTypeId == (int)ReturnType.ReferenceValue)
            {
                return new JObject(this, msg.Parameters[0].ToString());
            }
            // The elements of a reference array may already be JObject instances, and any other
            // element is taken as an object id and wrapped.
            if (msg.MessageTypeId == (int)ReturnType.ReferencesArray)
            {
                var objs = new JObject[msg.Parameters.Length];
                for (var i = 0; i < msg.Parameters.Length; i++)
                {
                    var param = msg.Parameters[i];
                    if (param is JObject)
                    {
                        objs[i] = (JObject)param;
                    }
                    else
                    {
                        objs[i] = new JObject(this, msg.Parameters[i].ToString());
                    }
                }
                return objs;
            }
            if (msg.MessageTypeId == (int)ReturnType.ByteArray)
            {
                // A byte array reply returns the whole parameter array, not just its first
                // element.
                return msg.Parameters;
            }
            if (msg.MessageTypeId == (int)Commands.mixedArrayWithCacheId)
            {
                // Example: parameters [a, b, 12] give the result [a, b] and a cacheId of 12.
                var result = new object[msg.Parameters.Length - 1];
                for (var i = 0; i < msg.Parameters.Length - 1; i++)
                {
                    result[i] = msg.Parameters[i];
                }
                cacheId = (int)msg.Parameters[msg.Parameters.Length - 1];
                return result;
            }
            if (msg.MessageTypeId == (int)Commands.instanceReferenceWithCacheId)
            {
                // The reference id is the first parameter and the cache id is the last.
                cacheId = (int)msg.Parameters[msg.Parameters.Length - 1];
                return new JObject(this, msg.Parameters[0].ToString());
            }
            if (msg.MessageTypeId == (int)Commands.instanceReferenceArrayWithCacheId)
            {
                cacheId = (int)msg.Parameters[msg.Parameters.Length - 1];
                // The trailing cache id is dropped, so parameters [x, y, 5] give two JObjects and
                // a cacheId of 5.
                var objs = new JObject[msg.Parameters.Length - 1];
                for (var i = 0; i < msg.Parameters.Length - 1; i++)
                {
                    var param = msg.Parameters[i];
                    if (param is JObject)
                    {
                        objs[i] = (JObject)param;
                    }
                    else
                    {
                        objs[i] = new JObject(this, msg.Parameters[i].ToString());
                    }
                }
                return objs;
            }

            if (msg.MessageTypeId == (int)Commands.valueWithCacheId)
            {
                cacheId = (int)msg.Parameters[msg.Parameters.Length - 1];
                return msg.Parameters[0];
            }
            // Any other reply type returns its first parameter unchanged.
            return msg.Parameters[0];
        }
    }
}
