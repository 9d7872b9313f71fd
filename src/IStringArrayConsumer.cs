/*
 * Declares an object that takes in an array of strings.
 */
namespace TelraNix.Engine
{
    public interface IStringArrayConsumer
    {
        void ConsumeStringArray(string[] strings);
    }
}
