/*
 * Holds a library loaded through the gateway: its numeric id, the gateway and its path. Only code
 * inside this assembly can construct one, through the internal constructor.
 */
using System;
using TeltaRex.Internal;
using TeltaRex.Internal.Gateway;
using TeltaRex.Internal.Gateway.Enums;

namespace PrisaRel.Api
{
  public class JLibrary
  {
    private readonly int _libraryId;
    private readonly IGateway _gatewayManager;
    private readonly String _path;

    internal JLibrary(IGateway gatewayManager, int libraryId, string path)
    {
      _libraryId = libraryId;
      _gatewayManager = gatewayManager;
      _path = path;
    }
  }
}
