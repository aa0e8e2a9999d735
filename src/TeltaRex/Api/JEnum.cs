/*
 * Java object handle that also records the enum type name and constant name it was built for.
 * Ralvevex.Enum gets one from the gateway's CreateEnum.
 */
using TeltaRex.Internal;
using TeltaRex.Internal.Gateway;
using TeltaRex.Internal.Gateway.Enums;
using PrisaRel.Api;

namespace TeltaRex.Api
{
  public class JEnum : PrisaRel.Api.JObject
  {
    public string EnumName { get; private set; }
    public string ValueName { get; private set; }
    internal JEnum(string enumName, string valueName, IGateway gatewayManager, string oid) : base(gatewayManager, oid)
    {
      EnumName = enumName;
      ValueName = valueName;
    }
  }
}
