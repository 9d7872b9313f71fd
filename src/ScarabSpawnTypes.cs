/*
 * Declares an enum of three scarab spawn behaviours, numbered 0 to 2 in declaration order.
 */
namespace TelraNix.Engine {
  public enum ScarabSpawnTypes {
    WalkForward,
    Sleeping,
    RocketUpward,
  }
}
