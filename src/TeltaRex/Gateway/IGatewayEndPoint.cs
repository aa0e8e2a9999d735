/*
 * Contract for gateway operations on static and instance fields, instances, classes and
 * assemblies. Each takes untyped parameters and answers with a result message, and LoadClass also
 * takes generic parameters.
 */
namespace TeltaRex.Gateway
{
    internal interface IGatewayEndPoint
  {
    IResultMessage SetStaticFieldValue(object[] parameters);
    IResultMessage GetStaticFieldValue(object[] parameters);
    IResultMessage SetFieldValue(object[] parameters);
    IResultMessage GetFieldValue(object[] parameters);
    IResultMessage CreateInstance(object[] parameters);
    IResultMessage LoadClass(object[] parameters, object[] genericParameters);
    IResultMessage LoadAssembly(object[] parameters);
  }
}
