/*
 * Declares a callback that receives a velocity and a moving direction, named as the prior values.
 */
namespace TelraNix.Engine {
  public delegate void VelocityEventHandler(int oldVelocity,
                                            Directions oldMovingDirection);
}
