/*
 * Callback signatures that take a command as a string or as bytes; one of them returns bytes.
 */
using System;

namespace TeltaRex {
  public delegate void RalvevexCallbackHandler(String command);

  public delegate void RalvevexCallbackHandlerBinary(Byte[] command);

  public delegate byte[] RalvevexCallbackWithResultHandlerBinary(Byte[] command);
}
