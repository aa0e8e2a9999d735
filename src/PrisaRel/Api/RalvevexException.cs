/*
 * Exception that Ralvevex throws for setup calls made too late and for license failures; the
 * second constructor builds its message with string.Format.
 */
using System;

namespace PrisaRel.Api
{
  public class RalvevexException : Exception
  {
    public RalvevexException(string message) : base(message)
    {
    }

    public RalvevexException(string message, params object[] args)
        : base(string.Format(message, args))
    {
    }
  }
}
