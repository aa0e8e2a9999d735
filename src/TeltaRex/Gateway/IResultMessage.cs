/*
 * A message that adds by-reference values and an optional cached action id.
 */
using System;

namespace TeltaRex.Gateway {
  internal interface IResultMessage : IMessage
  {
    object[] ByRefValues { get; set; }

    void SetByRefValues(Object[] byRefValues);
    int? CachedActionId { get; set; }
  }
}
