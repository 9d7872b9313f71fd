/*
 * Shows story text through one TextAnimator in two modes. ShowIntroText runs a timed intro that
 * fades the text in from black, holds it and fades it out, and Update ignores the providers until
 * that intro ends. Otherwise Update shows the first active registered provider, taking its text
 * from the provider or from the story table by instance ID, and hides the animator when none is
 * active. Initialize must run before Update, because it creates the animator.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System;

namespace TelraNix.Engine
{
	public class StoryTextService : IStoryTextService, IGameComponent, IUpdateable
	{
		private List<IStoryTextProvider> _textProviders = new List<IStoryTextProvider>();
		private IStoryTextProvider _currentTextProvider;
		public bool IsShowingText
		{
			get { return _currentTextProvider != null && _currentTextProvider.Active; }
		}

		#region IStoryTextService Members

		public void AddStoryProvider(IStoryTextProvider textProvider)
		{
			_textProviders.Add(textProvider);
		}

		#endregion

		#region IStoryTextService Members


		public event EventHandler StoryTextActivated;

		#endregion

		#region IStoryTextService Members


		public void SetStoryTable(IStoryTextRepository storyTable)
		{
			//story table is used to get the story text based on the instance id of the triggered object.
			this._storyTable = storyTable;
		}

		private IStoryTextRepository _storyTable;
		#endregion

		#region IStoryTextService Members


		public TextAnimator TextAnimator { get; private set; }

		#endregion

		#region IStoryTextService Members


		public void HideText()
		{
			ClearTextProviders();
		}

		#endregion

		private readonly int ShowIntroTextTime = 180;
		private int _introTextTimer;
		private int _showIntroTextTimer;
		private int IntroTextFadeInTime;
		private int IntroTextFadeOutTime;
		private bool _fadingInIntroText;
		private bool _introTextMode;
		#region IStoryTextService Members

		/// <summary>
		/// Fade times count Update calls, and the color starts black so the text brightens from
		/// nothing.
		/// </summary>
		public void ShowIntroText(string text, int fadeInTime, int fadeOutTime)
		{
			this._introTextMode = true;
			this.IntroTextFadeInTime = fadeInTime;
			this.IntroTextFadeOutTime = fadeOutTime;
			this._introTextTimer = 0;
			TextAnimator.Visible = true;

			_fadingInIntroText = true;
			TextAnimator.DrawColor = Color.Black;
			TextAnimator.SetText(text, 28, 7);
			TextAnimator.SetSpeed(MoveSpeeds.Normal);
		}
		#endregion

		#region IUpdateable Members



		/// <summary>
		/// Zeroing the hold counter starts the fade-out on the next idle frame; during the fade-in
		/// this has no effect, since the fade-in ends by setting the counter to 180.
		/// </summary>
		public void HurryUp()
		{
			this._showIntroTextTimer = 0;
		}

		public void Update(GameTime gameTime)
		{
			this.TextAnimator.Update(gameTime);
			if (this._introTextMode)
			{
				if (this._fadingInIntroText)
				{
					// Example: with fadeInTime 60, frame 30 draws 0.5 gray, and frame 60 turns the
					// text white and loads the timer with the fade-out length.
					this._introTextTimer++;
					if (this._introTextTimer >= this.IntroTextFadeInTime)
					{
						this._fadingInIntroText = false;
						this._introTextTimer = this.IntroTextFadeOutTime;
						this.TextAnimator.DrawColor = Color.White;
						this._showIntroTextTimer = ShowIntroTextTime;
					}
					else 
					{
						this.TextAnimator.DrawColor = GetColorFromPercent(this._introTextTimer, this.IntroTextFadeInTime);
					}
				}
				else if (this._introTextTimer > 0)
				{
					if (!this.TextAnimator.IsTextAnimating)
					{
						// From 180 the counter drops below zero after 181 idle frames and is then
						// held at 0, so each later idle frame takes one step off the fade-out
						// timer, dimming the text as timer over fadeOutTime.
						if (--this._showIntroTextTimer < 0)
						{
							this._showIntroTextTimer = 0;
							this._introTextTimer--;
							if (this._introTextTimer <= 0)
							{
								this._introTextMode = false;
								this.TextAnimator.Visible = false;
								this._introTextTimer = 0;
							}
							else
							{
								this.TextAnimator.DrawColor = GetColorFromPercent(this._introTextTimer, this.IntroTextFadeOutTime);
							}
						}
					}
				}
				return;
			}

			bool firedNewText = false;
			// Providers are checked in list order: the first active one that is not current takes
			// over and ends the loop, while an active current one only has its color copied and
			// the loop goes on.
			foreach (IStoryTextProvider provider in _textProviders)
			{
				//check to see if this object has new text to show!
				if (provider.Active)
				{
					//prepare for the text to display
					this.TextAnimator.Visible = true;
					firedNewText = true;
					//check to see if this is different do reset the animator after the comparison.
					if (!ReferenceEquals(_currentTextProvider, provider))
					{
						//reset
						if (_currentTextProvider != null)
						{
							_currentTextProvider.Deactivate();
						}
						_currentTextProvider = provider;

						string text = "";
						if (_currentTextProvider.HasCustomText)
						{
							text = _currentTextProvider.Text;
						}
						else
						{
							// SetStoryTable must have been called before a provider without custom
							// text activates.
							text = _storyTable.GetStoryText(_currentTextProvider.InstanceID);
						}
						//start the new text
						TextAnimator.SetText(text, 32, _currentTextProvider.DrawRow);

						if (StoryTextActivated != null)
						{
							StoryTextActivated(this, null);
						}
						//since we found a provider, break
						break;
					}

					//draw the new color
					TextAnimator.DrawColor = _currentTextProvider.CurrentColor;
				}
			}

			//if we have no new story providers, start hiding the text
			if (firedNewText == false)
			{

				//well this is important to -guarantee- the selection can occur.
				_currentTextProvider = null;

				if (TextAnimator != null)
				{
					TextAnimator.Visible = false;
				}
			}
			else if (TextAnimator.IsAllTextShown)
			{
				// This repeats on every frame while all text is shown.
				_currentTextProvider.MarkTextComplete();
			}
		}

		#endregion

		#region IStoryTextService Members

		public Color ShaderColor
		{
			get
			{
				//Now using the percent complete property of the story text provider to pull out the coloration, 
				//we are just using alpha for a fade effect
				float percent = _currentTextProvider.PercentComplete;

				// Example: PercentComplete 1.0 gives a black shade at alpha 0.6; this needs a
				// current provider.
				return new Color(0, 0, 0, percent - 0.4f);
			}
		}
		#endregion



		public bool DrawingUpperHalfOfScreen
		{
			// Rows 0 to 9 count as the upper half; like ShaderColor, this reads the current
			// provider.
			get { return _currentTextProvider.DrawRow < 10; }
		}
		private static Color GetColorFromPercent(int current, int max)
		{
			float percent = (float)current / max;
			return new Color(percent, percent, percent, 1.0f);
		}
		#region IStoryTextService Members

		/// <summary>
		/// The current provider is dropped without being deactivated, and the null check covers
		/// calls before Initialize.
		/// </summary>
		public void ClearTextProviders()
		{
			_textProviders.Clear();
			_currentTextProvider = null;
			if (TextAnimator != null)
			{
				TextAnimator.Visible = false;
			}
		}

		#endregion

		#region IGameComponent Members

		public void Initialize()
		{
			TextAnimator = new TextAnimator();
			TextAnimator.Initialize();
			TextAnimator.TopLeftPosition = new Point(64, 48);
		}

		#endregion

		#region IUpdateable Members

		public bool Enabled { get; set; }

		#endregion

		#region IUpdateable Members

		public event EventHandler<EventArgs> EnabledChanged;

		#endregion

		#region IUpdateable Members

		public int UpdateOrder { get; set; }

		#endregion

		#region IUpdateable Members

		public event EventHandler<EventArgs> UpdateOrderChanged;

		/// <summary>
		/// Stays true through the fade-out, because the fade-in leaves the timer at fadeOutTime.
		/// </summary>
		public bool IntroTextAnimating
		{
			get
			{
				return this._introTextTimer > 0 || this.TextAnimator.IsTextAnimating;
			}
		}
		#endregion
	}
}
