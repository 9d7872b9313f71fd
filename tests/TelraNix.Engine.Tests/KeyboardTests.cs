/*
 * Tests the on-screen keyboard, which takes its text from console standard input. The test
 * redirects Console.In, opens the keyboard with a consumer, and runs frames of input update then
 * keyboard update until the consumer receives text. A pipe-backed reader lets lines be written
 * after the keyboard is already waiting. The keyboard allows only one open request at a time, so
 * each request is run to its end before the next one is opened.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TelraNix.Engine.Input;
using Xunit;

namespace TelraNix.Engine.Tests
{
    public class KeyboardTests
    {
        /// <summary>
        /// Keeps the last text delivered; null means nothing has arrived yet.
        /// </summary>
        class Consumer : IKeyboardTextConsumer
        {
            public string Text;
            public void SetKeyboardText(string text) { Text = text; }
        }

        /// <summary>
        /// Each frame updates input before the keyboard, so the keyboard sees the current frame's
        /// buttons.
        /// </summary>
        static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                TestGame.Do(g =>
                {
                    InputProvider.Instance.Update();
                    g.OnScreenKeyboard.Update(new GameTime());
                });
        }

        [Fact]
        public void TypedTextReachesTheConsumerAndASecondRequestWhileOpenThrows()
        {
            var stdin = new TypedLines();
            Console.SetIn(stdin.Reader);
            var consumer = new Consumer();
            TestGame.Do(g => g.OnScreenKeyboard.ShowKeyboard("Name", "Type a name", "Hero", consumer));
            Frames(3);
            // A second request while the first is still open throws, and no text is delivered
            // before a line is typed.
            Assert.Throws<InvalidOperationException>(() =>
                TestGame.Do(g => g.OnScreenKeyboard.ShowKeyboard("Again", "", "", new Consumer())));
            Assert.Null(consumer.Text);

            stdin.WriteLine("Telra");
            // Delivery can take several frames after the write, so this polls for up to 100
            // frames.
            for (int i = 0; i < 100 && consumer.Text == null; i++)
                Frames(1);
            Assert.Equal("Telra", consumer.Text);

            var second = new Consumer();
            TestGame.Do(g => g.OnScreenKeyboard.ShowKeyboard("Name", "", "Hero", second));
            // An empty line yields the default text "Hero".
            stdin.WriteLine("");
            for (int i = 0; i < 100 && second.Text == null; i++)
                Frames(1);
            Assert.Equal("Hero", second.Text);
        }

        [Fact]
        public void HoldingBDiscardsTheTypedText()
        {
            Console.SetIn(new StringReader("discarded\n"));
            var consumer = new Consumer();
            // The x key reads as button B, as the assertion below confirms.
            TestGame.Key("down", "x");
            try
            {
                Frames(1);
                Assert.True(TestGame.Get(g => InputProvider.Instance.IsButtonDown(Buttons.B)));
                TestGame.Do(g => g.OnScreenKeyboard.ShowKeyboard("Name", "", "", consumer));
                Frames(30);
            }
            finally
            {
                TestGame.Key("up", "x");
            }
            // With B held, the request ends without delivering the line that was waiting on input.
            Assert.Null(consumer.Text);
            var next = new Consumer();
            // Opening again must not throw, which shows the discarded request has closed.
            TestGame.Do(g => g.OnScreenKeyboard.ShowKeyboard("Name", "", "", next));
            Frames(30);
        }

        /// <summary>Standard input that the test writes lines into while the game reads it.</summary>
        class TypedLines
        {
            private readonly StreamWriter _writer;
            public readonly TextReader Reader;

            /// <summary>
            /// The test writes to the server end of an anonymous pipe, and the redirected console
            /// reads the client end. AutoFlush sends each line at once, and Synchronized lets more
            /// than one thread share the reader.
            /// </summary>
            public TypedLines()
            {
                var server = new System.IO.Pipes.AnonymousPipeServerStream(System.IO.Pipes.PipeDirection.Out);
                var client = new System.IO.Pipes.AnonymousPipeClientStream(System.IO.Pipes.PipeDirection.In, server.ClientSafePipeHandle);
                _writer = new StreamWriter(server) { AutoFlush = true };
                Reader = TextReader.Synchronized(new StreamReader(client));
            }

            public void WriteLine(string line) { _writer.WriteLine(line); }
        }
    }
}
