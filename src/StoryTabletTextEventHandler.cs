/*
 * Declares a callback signature that carries a tablet's instance ID and its text.
 */
namespace TelraNix.Engine {
  public delegate void StoryTabletTextEventHandler(int tabletInstanceID,
                                                   string text);
}
