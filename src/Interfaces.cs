using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using TelraNix.Engine.Menus;
using TelraNix.Engine.Audio;
namespace TelraNix.Engine
{
    /// <summary>
    /// Encapsulates access to Content Manager in a service.
    /// </summary>
    public interface IContentService
    {
        ContentManager Content { get;  }
    }

    /// <summary>
    /// Encapsulates access to GraphicsDevice through a service.
    /// </summary>
    public interface IGraphicsService
    {
        SpriteBatch SpriteBatch { get; }

        /// <summary>
        /// In GraphicsProvider, assetName is relative to the Graphics folder.
        /// </summary>
        Texture2D LoadTexture(string assetName);
        void DrawTexture(Texture2D texture, Point position, SpriteLayers layer);
        /// <summary>
        /// rect is in pixels, and the color tints a white tile.
        /// </summary>
        void DrawSolidRectangle(Rectangle rect, Color drawColor, SpriteLayers layer);

        /// <summary>
        /// Draws a string onto the canvas
        /// </summary>
        void DrawString(string text, Point tilePosition);
        /// <summary>
        /// tilePosition is in tiles. In GraphicsProvider, the offset is added in pixels after the
        /// 2-pixel lift.
        /// </summary>
        void DrawString(string text, Point tilePosition, Point offsetInPixels);
        void DrawString(string text, Point tilePosition, bool shadowed);
        /// <summary>
        /// screenPosition is in pixels. When centered is true, its X is ignored.
        /// </summary>
        void DrawString(string text, Point screenPosition, bool shadowed, Color color, bool centered);
        /// <summary>
        /// x and y are pixels, not tiles.
        /// </summary>
        void DrawTinyString(string text, int x, int y, Color color);

        /// <summary>
        /// true selects the tiny font.
        /// </summary>
        TextSprite CreateTextSprite(bool tinyFont);

        /// <summary>
        /// Creates a Sprite of a character from the default tilesheet at the index given
        /// </summary>
        Sprite CreateSprite(TileIndex index);
        /// <summary>
        /// Creates a Sprite of a character from the Creature tilesheet at the index given
        /// </summary>
        Sprite CreateCreatureSprite(TileIndex index);

        /// <summary>
        /// In GraphicsProvider, each read returns a new sprite.
        /// </summary>
        Sprite WhiteTile { get; }

        /// <summary>
        /// Appends to listToCreate without clearing it, and leaves interior cells empty. An
        /// interval of zero or less draws no dividers.
        /// </summary>
        void BuildWindowTiles(List<Sprite> listToCreate, Rectangle areaInTiles, Color drawColor, int horizontalLineInterval);
        Sprite CreateParticle(TileIndex tileIndex);
        Sprite CreateRegionTile(int x, int y);
        Sprite CreateButtonIcon(Buttons button);

        /// <summary>
        /// Selects the two-row band that CreateRegionTile reads from.
        /// </summary>
        int TileSetID { get; set; }
    }

    public interface IPositionProvider
    {
        Point ScreenPosition { get; }
    }

    public interface IMenuService
    {
        void ShowMenu(Menu menu);

        bool MenuIsVisible { get; }
        void ShowToolTip(string text);
    }

    public interface ISoundEffectsService
    {
        /// <summary>
        /// Play the sound, and move the speaker to the pan
        /// </summary>
        /// <param name="sound"></param>
        /// <param name="pan">0 for max left, 1 for max right, 0.5 for center</param>
        void PlaySoundEffect(IPlayable sound, float pan);
    }

    /// <summary>
    /// Indicates that this object should make music or noise
    /// as long as it's onscreen
    /// </summary>
    public interface ILoopingSoundEmitter
    {
        bool IsMakingSound { get; }
        Sfx EmitterSound { get; }
    }

    public interface IKeyboardTextConsumer
    {
        void SetKeyboardText(string text);
    }

    public interface IOnScreenKeyboardService
    {
        /// <summary>
        /// The method returns nothing. The entered text comes back through
        /// textConsumer.SetKeyboardText.
        /// </summary>
        void ShowKeyboard(string title, string description, string defaultText, IKeyboardTextConsumer textConsumer);
    }

    public interface IControllable
    {
        MovementAxis WalkAxis { get; }
        void MoveForward();
        void WalkLaterally(Directions d);
        void NeutralMovement(MovementAxis axis);
        void UseSkill(Buttons buttons);
        void JumpBegin();
        void JumpRelease();
        void Dash();
        void EnterDoor();
    }

    public interface IWorldService
    {
        void AddActor(Actor actor);
        Creature GetHeroOnSamePlaneVisible(Creature lookingCreature);
        void TryEnterDoor(Door door, Creature creature);
        Actor GetRoomExit();
    }

    public interface IRectangleProvider
    {
        float Left { get; }
        float Top { get; }
        float Right { get; }
        float Bottom { get; }
        float Width { get; }
        float Height { get; }
    }

    public interface ICollisionService
    {
        Point GetNearestSafePoint(Point position, Body testBody);
        void Blast(Body exploder);
        bool LineOfSightBetweenBodies(Body lookingBody, Body targetBody);
        FeetSupportedStatuses GetFeetSupportedStatus(DynamicBody body);
        KinematicBody FindSupportingFloor(Body body);
        KinematicBody GetAdjacentKinematic(KinematicBody startingBody, Directions direction);
        /// <summary>
        /// The overload without the flag is a separate member, so implementations must keep both
        /// consistent.
        /// </summary>
        KinematicBody GetAdjacentKinematic(KinematicBody body, Directions direction, bool ignoreIntangibleKinematics);
        KinematicBody GetBlockingKinematic(KinematicBody movingBody, Directions d, int force, List<KinematicBody> pushableBodies);
        void PushBodiesRestingOnMe(KinematicBody pushingBody, Directions moveDirection, int velocity, int acceleration, bool alsoPushDynamics);
        void HaltBodiesRestingOnMe(KinematicBody body);
        void PushAndRotateBodiesOnMe(KinematicBody pushingBody, RotationDirections rotation, int velocity, int acceleration);
        void PushAndRotateBodiesOnMe(KinematicBody body, RotationDirections rotation, int velocity, int acceleration, bool ignoreKinematics);
        int GetBodyCountNearMe(Body body);
        void IterateForIntersections(DynamicBody body, int iterations);
    }

    public interface IItemObtainer
    {
        void ObtainItem(int ID);
    }
}
