/*
 * Declares something that plays with a given pan and may return the started sound instance.
 */
using Microsoft.Xna.Framework.Audio;
namespace TelraNix.Engine
{
    public interface IPlayable
    {
        SoundEffectInstance Play(float pan);
    }
}
