namespace TeltaRex.Engine.Entities
{
  /// <summary>
  /// An argument passed by reference. Value is what the method gets; for a local object reference
  /// it is the context's object under ObjectId, which the method's result then replaces.
  /// </summary>
  internal class ByRefArgument
  {
    public string ObjectId { get; set; }
    public bool LocalObjectReference { get; set; }
    public object Value { get; set; }
  }
}
