using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Diagnostics;

namespace TelraNix.Engine
{
    /// <summary>
    /// Provides static access to debug text drawn on the screen.
    /// </summary>
    public static class DebugHud
    {
        #region Private Classes
        /// <summary>
        /// One line of the bottom-left log; it expires after 120 Update calls.
        /// </summary>
        private class LogEvent
        {
            public readonly string Text;
            private int _lifeTimer;

            public LogEvent(string text)
            {
                this.Text = text;
                this._lifeTimer = 120;
            }

            public void Tick()
            {
                this._lifeTimer--;
            }

            public bool Expired { get { return this._lifeTimer <= 0; } }

            public override string ToString()
            {
                return this.Text;
            }
        }
        #endregion

        #region Private Members
        // Text that draws in the top left
        private static readonly Vector2 TextPosition = new Vector2(10f, 14f);
        // Values to show in the extra row
        private static List<object> _registration = new List<object>();
        // Events that just expired this frame
        private static List<LogEvent> _eventsToRemove = new List<LogEvent>();
        // Queue to show events in the bottom left
        private static List<LogEvent> _eventLogQueue = new List<LogEvent>(8);
        #endregion

        #region Public Members
        /// <summary>
        /// Text to show in the top left
        /// </summary>
        public static string Text { get; set; }

        /// <summary>
        /// The font to draw with.
        /// </summary>
        public static SpriteFont Font { get; set; }

        /// <summary>
        /// Draw in our Update.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Draw(SpriteBatch spriteBatch)
        {
            // Font must be set before Draw, since every string goes through ShadowDraw with it.
            if (DebugHud.Text != null)
                ShadowDraw(spriteBatch, Text, TextPosition);


            if (_registration.Count > 0)
            {
                for (int i = 0; i < _registration.Count; i++)
                {
                    // Registered values are re-read through ToString every frame; rows sit 24
                    // pixels apart starting at y = 74.
                    ShadowDraw(spriteBatch, _registration[i].ToString(), new Vector2(10f, 50f + (i + 1) * 24));
                }
            }

            // The log is anchored at the bottom: with 3 events, top is 600 and the rows land at
            // 600, 620 and 640.
            int top = 660 - (_eventLogQueue.Count * 20);
            for (int i = 0; i < _eventLogQueue.Count; i++)
            {
                ShadowDraw(spriteBatch, _eventLogQueue[i].ToString(), new Vector2(10f, top + (i * 20)));
            }
        }

        private static void ShadowDraw(SpriteBatch spriteBatch, string text, Vector2 position)
        {
            // The black copy is drawn first, one pixel down and right, so the yellow text sits on
            // top of its shadow.
            Vector2 shadowPosition = position + new Vector2(1f, 1f);
            spriteBatch.DrawString(Font, text, shadowPosition, Color.Black);
            spriteBatch.DrawString(Font, text, position, Color.Yellow);
        }

        [Conditional("DEBUG")]
        public static void Update()
        {
            // Expired events are gathered separately because removing from _eventLogQueue inside
            // its own foreach would throw.
            foreach (LogEvent ev in _eventLogQueue)
            {
                ev.Tick();
                if (ev.Expired)
                    _eventsToRemove.Add(ev);
            }

            foreach (LogEvent ev in _eventsToRemove)
            {
                _eventLogQueue.Remove(ev);
            }

            // Cleared so the next Update does not try to remove the same events again.
            _eventsToRemove.Clear();
        }

        /// <summary>
        /// Values registered here will print out every frame
        /// </summary>
        /// <param name="o"></param>
        public static void Register(object o)
        {
            // Duplicates are detected with Equals, so an equal value registered twice shows only
            // once.
            if (!_registration.Contains(o))
                _registration.Add(o);
        }

        /// <summary>
        /// Clears the data registered with debugger
        /// </summary>
        public static void ClearRegistration()
        {
            _registration.Clear();
        }

        /// <summary>
        /// Log an event to pop up as text in the debug area.
        /// </summary>
        public static void Log(object o)
        {
            // Null is ignored; the text is captured now, so later changes to the object do not
            // show.
            if (o == null)
                return;
            LogEvent ev = new LogEvent(o.ToString());
            _eventLogQueue.Add(ev);
        }
        #endregion
    }
}
