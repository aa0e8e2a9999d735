/*
 * JNI callback delegates over untyped commands; one of them returns a value.
 */
using System;

namespace TeltaRex.Gateway.Communication.Connections.Jni
{
  public delegate void JniCallBackEventHandler(Object command);
  public delegate Object JniCallBackEventWithResultHandler(Object command);
}
