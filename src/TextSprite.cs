using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Engine
{
	public class TextSprite
	{
		private readonly GraphicsProvider GraphicsProvider;

		/// <summary>
		///     The SpriteFont instance used for drawing.
		/// </summary>
		public readonly SpriteFont Font;

		/// <summary>
		///     Gets or sets the layer to draw the text on.
		/// </summary>
		public SpriteLayers Layer;

		/// <summary>
		///     Gets or sets a value indicating whether the text should display in visible mode.
		/// </summary>
		public bool IsVisible = true;

		/// <summary>
		///     Gets or sets the color to draw the text with.
		/// </summary>
		public Color DrawColor = Color.White;

		/// <summary>
		///		Whether or not the font contains a shadowed effect	
		/// </summary>
		public bool Shadowed = false;
		
		/// <summary>
		///     Gets or sets the text to draw.
		/// </summary>
		public string Text = string.Empty;

		private readonly SpriteBatch SpriteBatch;

		#region Fading and scaling

		private bool _autoZooming;
		private int _autoZoomTime;
		private int _autoZoomTimer;
		private int FadeInTime = 60;
		private int FadeOutTime = 60;
		private FaderStages _faderStage;
		private int _fadeTimer;
		private int HoldOnFullTime; 

		#endregion

		private Vector2 _drawPosition = new Vector2(50, 50);
		#region Initializer

		/// <summary>
		///     Creates a new instance of the TextSprite class.
		/// </summary>
		/// <param name="graphicsProvider">The GraphicsProvider containing the sprite elements.</param>
		/// <param name="font">The font used to draw the text.</param>
		public TextSprite(GraphicsProvider graphicsProvider, SpriteFont font)
		{
			Font = font;
			GraphicsProvider = graphicsProvider;

			SpriteBatch = GraphicsProvider.SpriteBatch;
		} 
		#endregion

		#region Public methods

		public void SetPosition(int subTileRow, int subTileColumn)
		{
			_drawPosition = new Vector2(subTileRow * 8, subTileColumn * 8);
		}

		public void Center(int subTileRow, int columns)
		{
			int drawRow = subTileRow * 8;
			// Example: WidthInPixels 256 and 20 columns put the left edge at (256 - 160) / 2 = 48.
			int actualWidth = GraphicsProvider.WidthInPixels - columns * 8;
			int halfActualWidth = actualWidth / 2;

			_drawPosition = new Vector2(halfActualWidth, drawRow);
		}

		public void Center(int subTileRow)
		{
			// Measures the text in pixels with the font, unlike the overload above, which takes a
			// width in 8-pixel columns.
			int columns = (int)Font.MeasureString(Text).X;
			int actualWidth = GraphicsProvider.WidthInPixels - columns;
			int halfActualWidth = actualWidth / 2;

			_drawPosition = new Vector2(halfActualWidth, subTileRow * 8);
		}

		public void Reset()
		{
			_faderStage = FaderStages.FullyFadedOut;
			_autoZooming = false;
			_autoZoomTimer = 0;
			_fadeTimer = 0;
		}

		/// <summary>
		///     Automatically scales the text from a large size (4x) to its normal size.
		/// </summary>
		/// <param name="frames"></param>
		public void AutoZoom(int frames)
		{
			if (frames <= 0)
				throw new ArgumentException("Cannot be zero or lower", "frames");

			_autoZoomTime = frames;
			_autoZoomTimer = _autoZoomTime;
			_autoZooming = true;
		}

		/// <summary>
		///     Sets the FullyFadedIn stage of the sprite.
		/// </summary>
		public void FadeFull()
		{
			// start from fully fade in mode
			_faderStage = FaderStages.FullyFadedIn;
		}

		public void Fade(int fadeInTime, int holdTime, int fadeOutTime)
		{
			FadeInTime = fadeInTime;
			HoldOnFullTime = holdTime;
			FadeOutTime = fadeOutTime;

			// With no fade-in the sprite starts fading out at once and the hold time is never
			// used.
			if (fadeInTime > 0)
			{
				_faderStage = FaderStages.FadingIn;
				_fadeTimer = FadeInTime;
			}
			else
			{
				_faderStage = FaderStages.FadingOut;
				_fadeTimer = FadeOutTime;
			}
		}

		public void FadeOut(int frames)
		{
			FadeOutTime = frames;
			_faderStage = FaderStages.FadingOut;
			_fadeTimer = FadeOutTime;
		} 
		#endregion

		public void Update()
		{
			if (--_autoZoomTimer < 0)
				_autoZoomTimer = 0;

			// A stage ends when its timer goes below zero, so each stage lasts its time plus one
			// update. FadingIn leads to FullyFadedIn for the hold time, then FadingOut, then
			// FullyFadedOut, which stays.
			switch (_faderStage)
			{
				case FaderStages.FadingOut:
					if (--_fadeTimer < 0)
					{
						_faderStage = FaderStages.FullyFadedOut;
						_fadeTimer = 0;
					}
					break;
				case FaderStages.FadingIn:
					if (--_fadeTimer < 0)
					{
						_fadeTimer = HoldOnFullTime;
						_faderStage = FaderStages.FullyFadedIn;
					}
					break;
				// FullyFadedIn counts down whatever _fadeTimer holds. FadeFull does not set it, so
				// after Reset the fade-out starts on the next Update.
				case FaderStages.FullyFadedIn:
					if (--_fadeTimer < 0)
					{
						_fadeTimer = FadeOutTime;
						_faderStage = FaderStages.FadingOut;
					}
					break;
			}
		} // end of Update() method

		/// <summary>
		///     Gets the actual color to draw the sprite as a result of its fading stage.
		/// </summary>
		private Color ActualColor
		{
			get
			{
				switch (_faderStage)
				{
					case FaderStages.FullyFadedIn:
						return DrawColor;
					case FaderStages.FadingIn:
						// Alpha stays 1, so fading runs to and from black, not transparency.
						// Example: FadeInTime 60 with 15 left gives brightness 0.75.
						float brightness = 1.0f - _fadeTimer / (float)FadeInTime;
						float colorResultR = DrawColor.R / 255.0f * brightness;
						float colorResultG = DrawColor.G / 255.0f * brightness;
						float colorResultB = DrawColor.B / 255.0f * brightness;
						return new Color(colorResultR, colorResultG, colorResultB, 1.0f);
					case FaderStages.FullyFadedOut:
						return Color.Black;
					case FaderStages.FadingOut:
						brightness = _fadeTimer / (float)FadeOutTime;
						colorResultR = DrawColor.R / 255.0f * brightness;
						colorResultG = DrawColor.G / 255.0f * brightness;
						colorResultB = DrawColor.B / 255.0f * brightness;
						return new Color(colorResultR, colorResultG, colorResultB, 1.0f);
					default:
						throw new InvalidOperationException();
				}
			}
		} // end of ActualColor property

		#region Drawable Methods

		public void Draw()
		{
			if (Text == string.Empty || !IsVisible)
				return;

			// A faded-out sprite draws nothing, so after Reset nothing shows until Fade or
			// FadeFull.
			if (this._faderStage == FaderStages.FullyFadedOut)
				return;

			float scale;
			Vector2 position;
			if (this._autoZooming)
			{
				// Scale falls linearly from 4 to 1 over the zoom frames and then stays at 1.
				// Example: with 60 frames, a timer of 30 gives 2.
				scale = (4f * this._autoZoomTimer) / this._autoZoomTime;

				if (scale < 1)
				{
					scale = 1;
				}

				// After AutoZoom this branch runs until Reset, even at scale 1. The text is
				// recentred by its length in 8-pixel characters and lifted above the draw row.
				// Example: width 256, 10 characters and scale 2 give x 48 and y 24 above
				// _drawPosition.Y.
				int offsetX = this.GraphicsProvider.WidthInPixels - (int)(this.Text.Length * 8 * scale);
				position = new Vector2(offsetX / 2, this._drawPosition.Y - ((8 * scale) + 8));
			}
			else
			{
				scale = 1;
				position = this._drawPosition;
			}


			if (this.Shadowed)
			{
				// The origin of (-1, -1) shifts the shadow one pixel right and down, times the
				// scale. The shadow stays black whatever the fade stage.
				this.SpriteBatch.DrawString(this.Font, this.Text, position, Color.Black, 0, new Vector2(-1,-1), scale, SpriteEffects.None, (this.Layer + 1).ToFloat());
			}

			this.SpriteBatch.DrawString(this.Font, this.Text, position, this.ActualColor, 0, Vector2.Zero, scale, SpriteEffects.None, this.Layer.ToFloat());
		}

		#endregion


		#region BaseObject Members
		public override string ToString()
		{
			return "TextSprite:" + this.Text;
		} 
		#endregion
	}
}
