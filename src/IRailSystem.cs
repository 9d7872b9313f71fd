/*
 * Answers whether a rail car may move in a given direction and which direction it takes next.
 */
namespace TelraNix.Engine
{
    public interface IRailSystem
    {
        bool CanMove(IRailConsumer car, Directions desiredDirection);

        Directions GetNextDirection(IRailConsumer car, Directions currentDirection);

    }
}
