using Message = System.Object;

namespace TeltaRex.Gateway
{
    /// <summary>
    /// Each operation takes its arguments as an untyped array. LoadClass takes generic type
    /// arguments separately.
    /// </summary>
    internal interface IGatewayEndPoint
  {
    IResultMessage SetStaticFieldValue(Message[] parameters);
    IResultMessage GetStaticFieldValue(Message[] parameters);
    IResultMessage SetFieldValue(Message[] parameters);
    IResultMessage GetFieldValue(Message[] parameters);
    IResultMessage CreateInstance(Message[] parameters);
    IResultMessage LoadClass(Message[] parameters, Message[] genericParameters);
    IResultMessage LoadAssembly(Message[] parameters);
  }
}
