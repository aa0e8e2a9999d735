/*
 * Invokes a stored MethodInfo on an object taken from the ClrContext by id and returns the raw
 * return value without converting it to a message. A null parameters array selects a call with no
 * arguments. Otherwise the arguments are built from index 0, and the number of ByRefArgument
 * entries is counted on each call rather than taken from the constructor. After the call, a by-ref
 * value that refers to a local object replaces that object in the context. Execute returns only
 * the Result field of the invoke result.
 */
using TeltaRex.Engine.Entities;
using TeltaRex.Engine.Helpers;
using TeltaRex.Engine.Infrastructure;
using TeltaRex.Engine.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TeltaRex.Internal.Commons;

namespace TeltaRex.Engine.CachedActions
{
    class CachedInvokeMethodNoArgsDoubleArrayAction : ICachedAction
    {
        MethodInfo _method;
        int _byRefCount;
        bool _hasRefParams;
        public CachedInvokeMethodNoArgsDoubleArrayAction(MethodInfo method, int byRefCount)
        {
            _method = method;
            _byRefCount = byRefCount;
            _hasRefParams = byRefCount > 0;
        }

        public object Execute(string oid, object[] parameters, ClrContext context)
        {
            // With null parameters the method is invoked with a null argument array, which
            // reflection accepts only for a method that takes no parameters.
            if (parameters != null)
            {
                var objParameters = new List<object>();
                var parametersTypes = new List<Type>();
                string explicitInterface;
                // Unlike the action that skips two leading entries, this builds arguments from
                // index 0, so parameters[i] maps straight to invoke slot i.
                ParametersBuilder.BuildParameters(objParameters, parametersTypes, parameters, 0, out explicitInterface);
                object targetObject = LoadTargetObject(oid, context);
                MethodInvokeResult result = InvokeMethod(targetObject, _method, objParameters, parameters, context);
                return result.Result;
            }
            else
            {
                object targetObject = LoadTargetObject(oid, context);
                return InvokeMethod(targetObject, _method, context);
            }            
        }

        private MethodInvokeResult InvokeMethod(object targetObject, MethodInfo mi, List<object> objParameters, object[] parameters, ClrContext context)
        {
            // Example: for parameters [a, ByRefArgument, b, ByRefArgument] the count is 2, so
            // retVal has two slots and the by-ref path is taken. With no ByRefArgument, the count
            // is 0 and the plain call below is used.
            var refparamcount = parameters.Count(p => p is ByRefArgument);

            if (refparamcount > 0)
            {

                var paramsArrayWithRefs = objParameters.ToArray();
                var retVal = new object[refparamcount];
                // Invoke writes ref and out values back into paramsArrayWithRefs, and that is
                // where the loop reads them from.
                var resultObj = mi.Invoke(targetObject, paramsArrayWithRefs);
                var arr_idx = 0;
                // The arguments start at index 0 here, so argument i is slot i of the invoke array.
                for (int i = 0; i < parameters.Length; i++)
                {
                    var paramAsRef = parameters[i] as ByRefArgument;
                    if (paramAsRef != null)
                    {
                        if (paramAsRef.LocalObjectReference)
                        {
                            context.ReplaceObject(paramAsRef.ObjectId, paramsArrayWithRefs[i]);
                        }
                        else
                        {
                            retVal[arr_idx] = paramsArrayWithRefs[i];
                        }
                        // The index advances for local references too, so a value that is returned
                        // keeps its position among all by-ref arguments.
                        arr_idx++;
                    }
                }
                return new MethodInvokeResult { Result = resultObj, ByRefResult = retVal };
            }
            else
            {
                var resultObj = mi.Invoke(targetObject, objParameters.ToArray());
                return new MethodInvokeResult { Result = resultObj, ByRefResult = null };
            }
        }

        private object InvokeMethod(object targetObject, MethodInfo mi, ClrContext context)
        {
            // Passing null here means no arguments, matching the null-parameters branch of
            // Execute.
            return mi.Invoke(targetObject, null);
        }

        protected object LoadTargetObject(object id, ClrContext context)
        {
            var oid = (string)id;
            // An id missing from the context throws with that id in the message, and the method is
            // never invoked.
            if (!context.ObjectsContainsKey(oid))
            {
                throw new Exception("Object reference not found: " + oid);
            }
            return context.GetObject(oid);
        }

        private struct MethodInvokeResult
        {
            public object Result;
            public object[] ByRefResult;
        }
    }
}
