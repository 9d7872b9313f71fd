using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TelraNix.Engine.Input
{
    /// <summary>
    ///     Creates a controller which uses the game pad (Xbox controller) for input.
    /// </summary>
    public class GamePadController
    {
        /// <summary>
        /// Every button query and ToString use this index.
        /// </summary>
        public readonly PlayerIndex PlayerIndex;
        private readonly InputProvider Input;

        /// <summary>
        ///     Gets or sets the entity controlled by this controller.
        /// </summary>
        public IControllable ControlledEntity { get; set; }

        /// <summary>
        /// Checked only by Update; ControlMe drives its creature even while this is true.
        /// </summary>
        public bool SuspendEntityInput { get; set; }

        /// <summary>
        ///     Initializes a controller for the specified player and bean entity.
        /// </summary>
        /// <param name="index">The player that is controlling the entity</param>
        public GamePadController(PlayerIndex index, InputProvider input)
        {
            PlayerIndex = index;
            Input = input;
        }

        /// <summary>
        ///     Updates the controller.
        /// </summary>
        public void Update()
        {
            // Update needs an entity and does nothing without one.
            if (ControlledEntity == null)
                return;

            if (SuspendEntityInput)
                return;


            //-- movement --
            // if we are walking or jumping do not allow for vertical directions with the analog controller, on the otherhand when climbing
            // prefer the horizontal direction

            if (ControlledEntity.WalkAxis == MovementAxis.X)
            {
                // An X-axis entity reads only left and right; the other axis reads only up and
                // down. Right wins when both are held, and holding neither sends NeutralMovement
                // for that axis.
                if (Input.IsButtonDown(Buttons.DPadRight, PlayerIndex))
                    ControlledEntity.WalkLaterally(Directions.Right);
                else if (Input.IsButtonDown(Buttons.DPadLeft, PlayerIndex))
                    ControlledEntity.WalkLaterally(Directions.Left);
                else
                    ControlledEntity.NeutralMovement(MovementAxis.X);
            }
            else if (Input.IsButtonDown(Buttons.DPadUp, PlayerIndex))
                ControlledEntity.WalkLaterally(Directions.Up);
            else if (Input.IsButtonDown(Buttons.DPadDown, PlayerIndex))
                ControlledEntity.WalkLaterally(Directions.Down);
            else
                ControlledEntity.NeutralMovement(MovementAxis.Y);


            // special actions

            if (Input.IsButtonNew(Buttons.DPadUp, PlayerIndex))
                ControlledEntity.EnterDoor();

            // A new press starts a jump and a release ends it; the else keeps both from firing in
            // one frame.
            if (Input.IsButtonNew(Buttons.A, PlayerIndex))
                ControlledEntity.JumpBegin();
            else if (Input.IsButtonReleased(Buttons.A, PlayerIndex))
                ControlledEntity.JumpRelease();



            // The entity gets the whole current button state and picks the skill from it.
            Buttons input = Input.GetCurrentInput();

            // Only one action fires per frame, in the order Y, X, B, then RightTrigger. Dash fires
            // only when no skill button is newly pressed.
            if (Input.IsButtonNew(Buttons.Y, PlayerIndex))
                ControlledEntity.UseSkill(input);
            else if (Input.IsButtonNew(Buttons.X, PlayerIndex))
                ControlledEntity.UseSkill(input);
            else if (Input.IsButtonNew(Buttons.B, PlayerIndex))
                ControlledEntity.UseSkill(input);
            else if (Input.IsButtonNew(Buttons.RightTrigger, PlayerIndex))
                ControlledEntity.Dash();
        } // end of update() method

        // this is used to enforce the control of an entity when you want the user to only be able to control
        // a target creature, during cinematics when you need full control, etc.
        public void ControlMe(IControllable creature)
        {
            // This is the same mapping as Update, for a creature given by the caller, without the
            // null or suspend checks.
            if (creature.WalkAxis == MovementAxis.X)
            {
                if (Input.IsButtonDown(Buttons.DPadRight, PlayerIndex))
                    creature.WalkLaterally(Directions.Right);
                else if (Input.IsButtonDown(Buttons.DPadLeft, PlayerIndex))
                    creature.WalkLaterally(Directions.Left);
                else
                    creature.NeutralMovement(MovementAxis.X);
            }
            else if (Input.IsButtonDown(Buttons.DPadUp, PlayerIndex))
                creature.WalkLaterally(Directions.Up);
            else if (Input.IsButtonDown(Buttons.DPadDown, PlayerIndex))
                creature.WalkLaterally(Directions.Down);
            else
                creature.NeutralMovement(MovementAxis.Y);


            // special actions

            if (Input.IsButtonNew(Buttons.DPadUp, PlayerIndex))
                creature.EnterDoor();

            // Unlike Update, JumpBegin is called on every frame that A is held, not only on the
            // first.
            if (Input.IsButtonDown(Buttons.A, PlayerIndex))
                creature.JumpBegin();
            else if (Input.IsButtonReleased(Buttons.A, PlayerIndex))
                creature.JumpRelease();

            Buttons input = Input.GetCurrentInput();

            if (Input.IsButtonNew(Buttons.Y, PlayerIndex))
                creature.UseSkill(input);
            else if (Input.IsButtonNew(Buttons.X, PlayerIndex))
                creature.UseSkill(input);
            else if (Input.IsButtonNew(Buttons.B, PlayerIndex))
                creature.UseSkill(input);
            else if (Input.IsButtonNew(Buttons.RightTrigger, PlayerIndex))
                creature.Dash();
        } // end of ControlMe() method

        public void Rumble()
        {
            Input.Rumble(Input.LockedPlayerIndex);
        }

        public override string ToString()
        {
            return "Player:" + PlayerIndex;
        }
    } // end of GamePadController class
}
