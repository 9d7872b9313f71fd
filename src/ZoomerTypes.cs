/*
 * Declares an enum of zoomer movement abilities, where None (0) is the default value.
 */
namespace TelraNix.Engine {
  public enum ZoomerTypes {
    None,
    CanWalkUpWalls,
    CanWalkOnCeilings
  }
}
