using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TeltaRex.Engine.Helpers;
using TeltaRex.Engine.Infrastructure;

namespace TeltaRex.Engine.CommandHandlers.InvokeMethod
{
    internal class InvokeStaticMethodHandler : InvokeMethodHandler
    {
        /// <summary>
        /// Resolves a public static method, inherited ones included, in stages: exact signature
        /// lookup, then exact-type filtering if that lookup is ambiguous, then a generic-arity
        /// search, then a single-candidate fallback that accepts castable arguments.
        /// </summary>
        protected override MethodInfo LoadMethodInfo(string methodName, string explicitInterface, bool explicitInterfaceSpecified, object id, object[] parameters, List<Type> parametersTypes, object[] genericParameters, ClrContext context)
        {
            // For static calls the id is always a type id, not an object id.
            var typeId = (int)id;
            Type type = context.GetType(typeId);
            MethodInfo mi = null;
            try
            {
                // An exact match on the argument types; a null result here is not an error, it
                // only sends the lookup on to the later stages.
                mi = type.GetMethod(
                    methodName,
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy,
                    null,
                    parametersTypes.ToArray(),
                    null
                );
            }
            catch (AmbiguousMatchException)
            {
                // The way .GetMethod() works is that it does it's own type matching
                // when provided with argument types.
                // This can work well for some cases, especially on method overloading (with varying types method overloading).
                // However it's also does some dumb type matching as well.
                // For example it treats Generic<SomeType> the same as Generic<object> when attempting to match method types.
                // This can lead to an AmbiguousMatchException when you have type hierarchy.
                // One thing we can do to handle the exception, is to explicitly check for method types that match our argument types.
                var overloadMethods =
                            type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                                .Where(m => m.Name == methodName
                                    // The nr. different methods are the same
                                    && m.GetParameters().Length == parametersTypes.Count
                                    // Same amount of generics
                                    && (genericParameters == null || (m.IsGenericMethod == (genericParameters.Length > 0)
                                                                      && (genericParameters.Length > 0 && m.GetGenericArguments().Length == genericParameters.Length)))
                                )
                                .ToList();


                // A special case is needed to handle Generic method overloading. We need to check if we have a match based on argument types and 
                // return the appropriate method. Failing to handle this case will cause the .MakeGenericMethod() to be called on the wrong overload
                // resulting in an exception.
                // This block is responsible for handling method overloading when using Generics
                if (overloadMethods.Count > 0)
                {
                    // Picks the first overload whose declared parameter types equal the argument
                    // types exactly; no conversion or base type is accepted at this stage.
                    foreach (var method in overloadMethods)
                    {
                        ParameterInfo[] methodParameters = method.GetParameters();
                        if (methodParameters.Length == parametersTypes.Count)
                        {
                            bool foundMethod = true;
                            for (int i = 0; i < parametersTypes.Count; i++)
                            {
                                if (methodParameters[i].ParameterType != parametersTypes[i])
                                {
                                    foundMethod = false;
                                    break;
                                }
                            }
                            // This part of the code could be merged into the for loop,
                            // but it is kept separate for easier understanding
                            if (foundMethod)
                            {
                                // A non-generic overload wins straight away; a generic one also
                                // needs the requested number of type arguments.
                                if (!(method.IsGenericMethod))
                                {
                                    mi = method;
                                    break;
                                }
                                else if (genericParameters != null && method.GetGenericArguments().Length == genericParameters.Length)
                                {
                                    mi = method;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // When type arguments are given, the method found so far is a generic definition and
            // must be closed with them before it can be invoked.
            if (genericParameters != null)
            {
                if (mi == null)
                {
                    // This is reached both when GetMethod returned null and when the ambiguity
                    // handling found no exact match.
                    mi = GetMethod(methodName, type, parameters, parametersTypes, genericParameters);
                }
                if (mi != null)
                {
                    // Each generic parameter must already be a Type; the cast throws otherwise.
                    mi = mi.MakeGenericMethod(genericParameters.Cast<Type>().ToArray());
                }
            }
            if (mi == null)
            {
                // SingleOrDefault throws when two static methods share the name and the parameter
                // count, so this fallback only applies to a name with one such candidate.
                var overloadMethod = type
                            .GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                            .SingleOrDefault(m => m.Name == methodName
                                    // The nr. different methods are the same
                                    && m.GetParameters().Length == parametersTypes.Count
                                    // Same amount of generics
                                    && (genericParameters == null || (m.IsGenericMethod == (genericParameters.Length > 0)
                                                                      && (genericParameters.Length > 0 && m.GetGenericArguments().Length == genericParameters.Length)))
                                );
                if (overloadMethod != null)
                {
                    ParameterInfo[] methodParameters = overloadMethod.GetParameters();
                    if (methodParameters.Length == parametersTypes.Count)
                    {
                        bool foundMethod = true;
                        for (int i = 0; i < parametersTypes.Count; i++)
                        {
                            if (methodParameters[i].ParameterType != parametersTypes[i])
                            {
                                // A null argument is accepted for any parameter type, and a
                                // non-null one only needs to be castable. For example, an Int32
                                // argument can still match a declared Int64 parameter if
                                // IsCastableTo allows it.
                                if (parameters[i] != null && IsCastableHelper.IsCastableTo(parametersTypes[i], methodParameters[i].ParameterType, false) == false)
                                {
                                    foundMethod = false;
                                    break;
                                }
                            }
                        }
                        if (foundMethod)
                        {
                            if (!(overloadMethod.IsGenericMethod))
                            {
                                mi = overloadMethod;

                            }
                            else if (genericParameters != null && overloadMethod.GetGenericArguments().Length == genericParameters.Length)
                            {
                                mi = overloadMethod;
                            }
                        }
                    }
                }
            }

            if (mi == null)
            {
                // The message lists every public static method of the type, inherited ones
                // included, so the caller can see the overloads it could have meant.
                throw new Exception($"Static method '{methodName}({string.Join(", ", parametersTypes.Select(t => t.Name).ToArray())})' on class '{type.Name}' from assembly '{type.Assembly.FullName}' was not found.\n\nAvailable methods are:\n{string.Join("\n", type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy).Select(m => m.ToString()).ToArray())}\n\n");
            }

            return mi;
        }


        /// <summary>
        /// Static invocation has no instance; the Type itself is returned as the target.
        /// </summary>
        protected override object LoadTargetObject(object id, ClrContext context)
        {
            var typeId = (int)id;
            return context.GetType(typeId);
        }
        /// <summary>
        /// Searches only generic public static methods with the same number of type arguments and
        /// the same argument count, and returns null when there are none.
        /// </summary>
        private MethodInfo GetMethod(string methodName, Type type, object[] parameters, List<Type> parametersTypes, object[] genericParameters)
        {
            var methods = type
                .GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                .Where(m => m.Name == methodName
                && m.IsGenericMethod
                && m.GetGenericArguments().Length == genericParameters.Length
                && m.GetParameters().Length == parameters.Length
                ).ToArray();

            // A single candidate is returned without checking its parameter types against the
            // arguments.
            if (methods.Length == 1)
            {
                return methods[0];
            }
            else if (methods.Length > 1)
            {
                var suitableMethods = new List<MethodInfo>();
                foreach (var method in methods)
                {
                    var methodParameters = method.GetParameters();
                    var isMatching = true;
                    // A parameter declared as a type parameter matches any argument; every other
                    // parameter needs an exact type. For example, with the arguments (string, int)
                    // and the overloads M<T>(T, string) and M<T>(T, int), only the second overload
                    // remains.
                    for (int i = 0; i < methodParameters.Length; i++)
                    {
                        // Here we handle cases where we want to call static method xMethod(string, string)
                        // but also have another overload of the same method 
                        // xMethod(T, string)
                        if (!methodParameters[i].ParameterType.IsGenericParameter && methodParameters[i].ParameterType != parametersTypes[i])
                        {
                            isMatching = false;
                            break;
                        }
                    }
                    if (isMatching)
                    {
                        suitableMethods.Add(method);
                    }
                }
                // Both zero and several suitable overloads end in the exception. The count in its
                // message is of all candidates, not only of the suitable ones.
                if (suitableMethods.Count == 1)
                {
                    return suitableMethods[0];
                }
                else
                {
                    throw new Exception($"Ambiguous method name '{methodName}'. '{methods.Length}' static methods with matching number of generic parameters '{genericParameters.Length}' and arguments found '{parameters.Length}'.");
                }
            }

            return null;
        }

    }
}
