/*
 * Kinds of result reference, numbered from 1: library, class, instance or instance array.
 */
namespace TeltaRex.Internal.Gateway.Enums
{
  public enum ResultMessageTypes
  {
    libraryReference = 1,
    classReference = 2,
    instanceReference = 3,
    instanceReferenceArray = 4
  }
}
