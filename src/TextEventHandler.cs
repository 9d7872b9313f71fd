/*
 * Declares a callback that receives the sending object and a text string.
 */
namespace TelraNix.Engine {
  public delegate void TextEventHandler(object sender, string text);
}
