/*
 * Runs a stored MethodInfo against an object looked up by id in the ClrContext and turns its
 * return value into a reply message through ResultToMessageConverter. Execute builds the call
 * arguments from the incoming parameters starting at index 2, loads the target, and invokes the
 * method. When the constructor was given a non-zero by-ref count, InvokeMethod reads the updated
 * ref and out values back from the argument array after the call. Each value either replaces an
 * object held in the context or is collected and returned with the result.
 */
using TeltaRex.Engine.Entities;
using TeltaRex.Engine.Helpers;
using TeltaRex.Engine.Infrastructure;
using TeltaRex.Engine.Services;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TeltaRex.Engine.CachedActions
{
    class CachedInvokeMethodAction : ICachedAction
    {
        MethodInfo _method;
        int _byRefCount;
        bool _hasRefParams;
        /// <summary>
        /// The byRefCount sets the size of the array that receives ref and out values, and it also
        /// picks the invoke path, so a count of zero means a plain call with no write-back.
        /// </summary>
        public CachedInvokeMethodAction(MethodInfo method, int byRefCount)
        {
            _method = method;
            _byRefCount = byRefCount;
            _hasRefParams = byRefCount > 0;
        }

        public object Execute(string oid, object[] parameters, ClrContext context)
        {
            var objParameters = new List<object>();
            // The first two entries of parameters are not method arguments, so argument
            // parameters[i] ends up in slot i - 2 of the invoke array, and InvokeMethod relies on
            // that same offset.
            ParametersBuilder.BuildParameters(objParameters, parameters, 2);
            object targetObject = LoadTargetObject(oid, context);
            MethodInvokeResult result = InvokeMethod(targetObject, _method, objParameters, parameters, context);

            if (context.Debug)
            {
                Console.Out.WriteLine("Invoked method {0} which returned: {1}", _method.Name, result.Result);
            }
            // ByRefResult is non-null only when the by-ref path ran, and then the converter
            // receives the collected ref and out values along with the return value.
            if (result.ByRefResult != null)
            {
                return ResultToMessageConverter.ConvertResultToMessage(result.Result, result.ByRefResult, context);
            }

            return ResultToMessageConverter.ConvertResultToMessage(result.Result, context);
        }

        private MethodInvokeResult InvokeMethod(object targetObject, MethodInfo mi, List<object> objParameters, object[] parameters, ClrContext context) 
        {
            if (_hasRefParams) 
            {

                // The array is kept in a local because Invoke writes ref and out values back into
                // the array it was given, and the loop below reads them from there.
                var paramsArrayWithRefs = objParameters.ToArray();
                var retVal = new object[_byRefCount];
                var resultObj = mi.Invoke(targetObject, paramsArrayWithRefs);
                var arr_idx = 0;
                // Example: with parameters of length 5 and a ByRefArgument at index 3, its new
                // value is read from slot 1. arr_idx moves on for every ByRefArgument, local or
                // not, so a local one leaves null at its position in retVal.
                for (int i = 2; i < parameters.Length; i++)
                {
                    var paramAsRef = parameters[i] as ByRefArgument;
                    if (paramAsRef != null) {
                        if (paramAsRef.LocalObjectReference)
                        {
                            // A local object reference is updated in place in the context under
                            // the same id, so later calls with that id see the new value.
                            context.ReplaceObject(paramAsRef.ObjectId, paramsArrayWithRefs[i - 2]);
                        }
                        else
                        {
                            retVal[arr_idx] = paramsArrayWithRefs[i - 2];
                        }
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

        protected object LoadTargetObject(object id, ClrContext context)
        {
            // The id must be a string, and any other type throws InvalidCastException before the
            // lookup runs.
            var oid = (string)id;
            if (!context.ObjectsContainsKey(oid))
            {
                throw new Exception("Object reference not found: " + oid);
            }
            return context.GetObject(oid);
        }

        private struct MethodInvokeResult {
            public object Result;
            public object[] ByRefResult;
        }
    }
}
