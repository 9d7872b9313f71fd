/*
 * A typewriter-style text control. SetText word-wraps a string and resets the reveal. Update grows
 * the visible prefix by a few characters every few frames and pushes it into a shadowed TextSprite
 * centered on a row. Draw renders that sprite in DrawColor. Nothing is drawn until Update has run
 * at least once, because the sprite is created lazily there.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Engine
{
    public class TextAnimator : Control
    {
        private int _textAnimationTimer;
        private int _textAnimationCurrentLength;
        private TextSprite _textSprite;
        private int _columns;
        /// <summary>
        /// The number of frames between reveal steps and the number of characters added per step;
        /// SetSpeed sets both.
        /// </summary>
        private int AnimationDelay = 2;
        private int AnimationCharsPerFrame = 1;
        private string _text = string.Empty;
        private int _textRow;
        public Color DrawColor { get; set; }

        public void SetSpeed(MoveSpeeds speed)
        {
            switch (speed)
            {
                // Fast and any unlisted speed use the same values as Normal.
                case MoveSpeeds.Normal: AnimationDelay = 2; AnimationCharsPerFrame = 1; break;
                case MoveSpeeds.VeryFast: AnimationDelay = 1; AnimationCharsPerFrame = 4; break;
                case MoveSpeeds.Fast:
                default:
                    AnimationDelay = 2; AnimationCharsPerFrame = 1; break;
            }
        }


        public string CurrentSubString
        {
            get 
            {
                // Depends on _textAnimationCurrentLength never exceeding _text.Length, which the
                // clamp in Update and the reset in SetText maintain.
                return _text.Substring(0, _textAnimationCurrentLength); 
            }
        }

        public bool IsAllTextShown
        {
            get { return _textAnimationCurrentLength == _text.Length; }
        }

        public bool IsTextAnimating
        {
            get { return _textAnimationCurrentLength < _text.Length; }
        }
        public void RestartTextAnimation()
        {
            _textAnimationTimer = 0;
            _textAnimationCurrentLength = 0;
        }

        /// <summary>
        /// Wrapping happens once here, so the reveal runs over the wrapped string, line breaks
        /// included. The sprite is cleared so old text does not show before the next Update.
        /// </summary>
        public void SetText(string text, int columnsToFitTo, int row)
        {
            _textRow = row;
            _text = AddLineBreaks(text, columnsToFitTo);
            _columns = columnsToFitTo;
            RestartTextAnimation();
            if (_textSprite != null)
                _textSprite.Text = "";
        }


        public void ShowAllText()
        {
            _textAnimationCurrentLength = _text.Length;

        }


        public override void Update(GameTime gameTime)
        {
            if (_textSprite == null)
            {
                _textSprite = GraphicsProvider.CreateTextSprite(false);
                _textSprite.Shadowed = true;
            }
            // The timer is decremented every frame, so the first step after a restart happens at
            // once, and later steps come every AnimationDelay frames. Example: Normal speed
            // reveals one character every 2 frames.
            if ((--_textAnimationTimer) <= 0)
            {
                if (IsTextAnimating)
                {
                    _textAnimationTimer = AnimationDelay;
                    // The clamp stops VeryFast's 4-character steps from overrunning the text.
                    _textAnimationCurrentLength = Math.Min(_textAnimationCurrentLength + AnimationCharsPerFrame, _text.Length);
                }
            }
            _textSprite.Text = CurrentSubString;
            _textSprite.Center(_textRow, _columns);
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible) 
                return;
            if (_textSprite != null)
            {
                _textSprite.DrawColor = DrawColor;
                _textSprite.Draw();
            }
            base.Draw(gameTime);
        }

        /// <summary>
        /// Greedy word wrap. It counts characters since the last cut, and once the count reaches
        /// widthInChars it emits the text up to the latest space as a trimmed line. Every line,
        /// including the last, ends with a newline. Example: "ab cd ef" at width 4 gives the lines
        /// "ab", "cd" and "ef".
        /// </summary>
        public static string AddLineBreaks(string text, int widthInChars)
        {
            var sb = new StringBuilder();
            int currentCount = 0;
            int lastBreakAt = 0;
            int placeToCut = 0;

            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == ' ')
                    lastBreakAt = i;

                if (currentCount >= widthInChars)
                {
                    // With no space after the last cut, the break is forced at i, and the
                    // character at i starts the next line, counted as 1.
                    bool noSpaceSinceCut = lastBreakAt <= placeToCut;
                    if (noSpaceSinceCut)
                        lastBreakAt = i;
                    sb.AppendLine(text.Substring(placeToCut, lastBreakAt - placeToCut).Trim());
                    // After a space break, the count carries over the characters already read past
                    // that space.
                    currentCount = noSpaceSinceCut ? 1 : i - lastBreakAt;
                    placeToCut = lastBreakAt;
                }
                else
                {
                    currentCount++;
                }
            }
            sb.AppendLine(text.Substring(placeToCut, text.Length - placeToCut).Trim());
            return sb.ToString();
        }

    }
}
