/*
 * Event handler delegates keyed by object id; one of them returns a result.
 */
namespace TeltaRex.Engine.Helpers {
  public delegate void CommonEventHandlerDlgt(string objectId, object[] args);
  public delegate object CommonEventWithResultHandlerDlgt(string objectId, object[] args);
}
