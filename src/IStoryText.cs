/*
 * Defines how story text reaches the screen. A provider supplies its text, progress, color and
 * row, and can be marked complete. A repository looks text up by instance ID. The service collects
 * providers, shows or hides story and intro text with fade times, and raises an event when story
 * text activates.
 */
using Microsoft.Xna.Framework;
using TelraNix.Engine.Menus;
namespace TelraNix.Engine
{
    public interface IStoryTextProvider
    {
        string Text { get; }
        bool HasCustomText { get; }
        float PercentComplete { get; }
        bool Active { get; }

        void Deactivate();

        int InstanceID { get; }

        Color CurrentColor { get; }

        void MarkTextComplete();
        int DrawRow { get; }
    }


    public interface IStoryTextRepository
    {
        string GetStoryText(int instanceID);
    }

    public interface IStoryTextService
    {
        void HideText();
        Color ShaderColor { get; }
        bool IsShowingText { get; }

        void SetStoryTable(IStoryTextRepository storyTextTable);
        void AddStoryProvider(IStoryTextProvider provider);
        event System.EventHandler StoryTextActivated;
        void ClearTextProviders();
        void ShowIntroText(string text, int fadeInTime, int fadeOutTime);
        TextAnimator TextAnimator { get; }
        bool IntroTextAnimating { get; }
        bool Enabled { get; set; }
        bool DrawingUpperHalfOfScreen { get; }
        void HurryUp();
    }
}
