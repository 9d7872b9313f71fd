// Stand-in for XNA's Guide (Microsoft.Xna.Framework.GamerServices, the Xbox guide), which MonoGame does not have.
// On a desktop the "on-screen keyboard" is the console: the title and description are printed, and one line
// typed on standard input is read in the background, so the game keeps running while the user types.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        private static Task<string> _keyboardInput;

        /// <summary>
        /// True from BeginShowKeyboardInput until its result is taken with EndShowKeyboardInput.
        /// </summary>
        public static bool IsVisible
        {
            get { return _keyboardInput != null; }
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            Console.WriteLine(title);
            Console.WriteLine(description);

            _keyboardInput = Task.Factory.StartNew(s =>
            {
                string line = Console.In.ReadLine();
                return line == string.Empty ? defaultText : line;
            }, state, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            if (callback != null)
                _keyboardInput.ContinueWith(t => callback(t));
            return _keyboardInput;
        }

        /// <summary>
        /// The line typed, the default text for an empty line, or null when standard input is closed.
        /// </summary>
        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            string text = ((Task<string>)result).Result;
            _keyboardInput = null;
            return text;
        }
    }
}
