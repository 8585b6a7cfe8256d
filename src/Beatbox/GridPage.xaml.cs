/*
 * Runs a four-instrument, eight-step sequencer built from a grid of checkboxes named kick, hat,
 * snare and clap, numbered 1 to 8. A DispatcherTimer advances a shared step index from 0 to 7 and
 * wraps. Each tick plays the loaded sound for every checked box in that column and moves the
 * progress bar. The play button starts and stops the timer and resets the step, and the slider
 * sets the time per step. The four sound effects are loaded in the constructor into one array,
 * which both the tick handler and the test buttons index. Checkbox and slider values are saved to
 * the page State when leaving, and are restored only by a newly constructed page that finds the
 * marker key.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.Windows.Threading;
using System.IO;

namespace Beatbox
{
	/// <summary>
	/// Provides the UI for the App and the UI interaction for when users are arranging their beat via a grid interface.
	/// </summary>
	public partial class GridPage : PhoneApplicationPage
	{
		//Composes a beat via arrays of booleans and them use a count with a modular on it to count up the eight steps needed to 
		//play and arrange beat via loops.

		short position = -1;

		/// <summary>
		/// Set to true in the constructor and to false in OnNavigatedFrom, so it tells
		/// OnNavigatedTo whether this page object was rebuilt or kept its controls.
		/// </summary>
		bool isNewInstance;

		/// <summary>
		/// Index order is 0 kick, 1 hat, 2 snare, 3 clap, following the files LoadSounds opens; the
		/// tick switch and the test buttons both rely on this order.
		/// </summary>
		SoundEffect[] sounds;
		/// <summary>
		/// Only the play button starts or stops it; each Tick plays one step.
		/// </summary>
		DispatcherTimer _timer;

		public GridPage()
		{
			// InitializeComponent runs before _timer is assigned, which is why
			// slider1_ValueChanged checks _timer for null.
			InitializeComponent();
			LoadSounds();
			this.isNewInstance = true;
			_timer = new DispatcherTimer();
			// A ValueChanged raised while the XAML loads is ignored because _timer is still null,
			// so this half second holds until the slider's value next changes.
			_timer.Interval = TimeSpan.FromSeconds(.5);
			_timer.Tick += new EventHandler(_timer_Tick);
		}

		/// <summary>
		/// The position is advanced before anything plays, so a timer started after a stop
		/// (position -1) plays column 1 first, and 7 wraps through -1 to 0.
		/// </summary>
		void _timer_Tick(object sender, EventArgs e)
		{
			if (position >= 7)
			{
				position = -1;
			}
			position++;

			// Case n reads the boxes numbered n+1. IsChecked is a nullable bool, so == true treats
			// a null state as unchecked. Several sounds can start on the same tick.
			switch (position)
			{
				case 0:
					if (kickBox1.IsChecked == true)
						sounds[0].Play();
					if (hatBox1.IsChecked == true)
						sounds[1].Play();
					if (snareBox1.IsChecked == true)
						sounds[2].Play();
					if (clapBox1.IsChecked == true)
						sounds[3].Play();
					break;

				case 1:
					if (kickBox2.IsChecked == true)
						sounds[0].Play();
					if (hatBox2.IsChecked == true)
						sounds[1].Play();
					if (snareBox2.IsChecked == true)
						sounds[2].Play();
					if (clapBox2.IsChecked == true)
						sounds[3].Play();
					break;

				case 2:
					if (kickBox3.IsChecked == true)
						sounds[0].Play();
					if (hatBox3.IsChecked == true)
						sounds[1].Play();
					if (snareBox3.IsChecked == true)
						sounds[2].Play();
					if (clapBox3.IsChecked == true)
						sounds[3].Play();
					break;

				case 3:
					if (kickBox4.IsChecked == true)
						sounds[0].Play();
					if (hatBox4.IsChecked == true)
						sounds[1].Play();
					if (snareBox4.IsChecked == true)
						sounds[2].Play();
					if (clapBox4.IsChecked == true)
						sounds[3].Play();
					break;

				case 4:
					if (kickBox5.IsChecked == true)
						sounds[0].Play();
					if (hatBox5.IsChecked == true)
						sounds[1].Play();
					if (snareBox5.IsChecked == true)
						sounds[2].Play();
					if (clapBox5.IsChecked == true)
						sounds[3].Play();
					break;

				case 5:
					if (kickBox6.IsChecked == true)
						sounds[0].Play();
					if (hatBox6.IsChecked == true)
						sounds[1].Play();
					if (snareBox6.IsChecked == true)
						sounds[2].Play();
					if (clapBox6.IsChecked == true)
						sounds[3].Play();
					break;

				case 6:
					if (kickBox7.IsChecked == true)
						sounds[0].Play();
					if (hatBox7.IsChecked == true)
						sounds[1].Play();
					if (snareBox7.IsChecked == true)
						sounds[2].Play();
					if (clapBox7.IsChecked == true)
						sounds[3].Play();
					break;

				case 7:
					if (kickBox8.IsChecked == true)
						sounds[0].Play();
					if (hatBox8.IsChecked == true)
						sounds[1].Play();
					if (snareBox8.IsChecked == true)
						sounds[2].Play();
					if (clapBox8.IsChecked == true)
						sounds[3].Play();
					break;
			}
			// Integer arithmetic: position 0 gives 100/8 = 12, position 3 gives 400/8 = 50 and
			// position 7 gives 800/8 = 100, so the bar fills in eight steps.
			progressBar1.Value = ((position + 1) * 100) / 8;
		}

		//loads the sounds into an array of SoundEffects so that they are ready to be played by our App.
		private void LoadSounds()
		{
			// Each stream is closed after SoundEffect.FromStream has built the effect from it.
			sounds = new SoundEffect[4];
			Stream stream = TitleContainer.OpenStream("Audio/kick01.wav");
			sounds[0] = SoundEffect.FromStream(stream);
			stream.Close();

			stream = TitleContainer.OpenStream("Audio/hat01.wav");
			sounds[1] = SoundEffect.FromStream(stream);
			stream.Close();

			stream = TitleContainer.OpenStream("Audio/snare02.wav");
			sounds[2] = SoundEffect.FromStream(stream);
			stream.Close();

			stream = TitleContainer.OpenStream("Audio/clap01.wav");
			sounds[3] = SoundEffect.FromStream(stream);

			stream.Close();
			// XNA audio used from a Silverlight page relies on FrameworkDispatcher.Update being
			// called; it is called here once the four effects exist.
			FrameworkDispatcher.Update();
		}

		//button click event handlers to play the specified sound that should be played when the button is clcked
		//debug tool for instruments as well as a user interface element
		private void button1_Click(object sender, RoutedEventArgs e)
		{
			// These test buttons play one fixed entry each, independent of the grid and the timer:
			// this one plays index 0 (kick), and button2 to button4 play 1 to 3 in the same order.
			sounds[0].Play();

		}

		private void button2_Click(object sender, RoutedEventArgs e)
		{
			sounds[1].Play();
		}

		private void button3_Click(object sender, RoutedEventArgs e)
		{
			sounds[2].Play();
		}

		private void button4_Click(object sender, RoutedEventArgs e)
		{
			sounds[3].Play();
		}

		//click event handler to start or stop the beat via the play button
		private void playButton_Click(object sender, RoutedEventArgs e)
		{
			// The timer's IsEnabled state serves as the play or stop state, with no separate flag.
			if (_timer.IsEnabled == false)
			{
				_timer.Start();
				playButton.Content = "Stop";
			}
			else
			{
				_timer.Stop();
				playButton.Content = "Play";
				// Resetting to -1 makes the next start begin at column 1 instead of resuming
				// partway through the bar.
				position = -1;
			}

			// Cleared on both start and stop; once running, the first tick sets it to 12.
			progressBar1.Value = 0;
		}

		//changes the speed that the beat is played at, numbers were very arbitrary and just 'sounded' right after play testing, value
		//between 100 and 400
		private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (_timer != null)
			{
				// Steps per minute = NewValue * 3 + 100, and the division is floating point
				// because NewValue is a double: a value of 0 gives 1/100 minute = 0.6 s per step,
				// and 100 gives 1/400 minute = 0.15 s.
				_timer.Interval = TimeSpan.FromMinutes(1 / (e.NewValue * 3 + 100));
			}
		}

		/// <summary>
		/// Tombstoning Data
		/// </summary>
		/// <param name="e"></param>
		protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
		{
			// Saves all 32 checkboxes, then the slider, into the page's State dictionary, which
			// the phone keeps if the app is tombstoned.
			base.OnNavigatedFrom(e);
			Tombstoning.StateUtils.PreserveState(this.State, kickBox1);
			Tombstoning.StateUtils.PreserveState(this.State, kickBox2);
			Tombstoning.StateUtils.PreserveState(this.State, kickBox3);
			Tombstoning.StateUtils.PreserveState(this.State, kickBox4);
			Tombstoning.StateUtils.PreserveState(this.State, kickBox5);
			Tombstoning.StateUtils.PreserveState(this.State, kickBox6);
			Tombstoning.StateUtils.PreserveState(this.State, kickBox7);
			Tombstoning.StateUtils.PreserveState(this.State, kickBox8);
			Tombstoning.StateUtils.PreserveState(this.State, hatBox1);
			Tombstoning.StateUtils.PreserveState(this.State, hatBox2);
			Tombstoning.StateUtils.PreserveState(this.State, hatBox3);
			Tombstoning.StateUtils.PreserveState(this.State, hatBox4);
			Tombstoning.StateUtils.PreserveState(this.State, hatBox5);
			Tombstoning.StateUtils.PreserveState(this.State, hatBox6);
			Tombstoning.StateUtils.PreserveState(this.State, hatBox7);
			Tombstoning.StateUtils.PreserveState(this.State, hatBox8);
			Tombstoning.StateUtils.PreserveState(this.State, snareBox1);
			Tombstoning.StateUtils.PreserveState(this.State, snareBox2);
			Tombstoning.StateUtils.PreserveState(this.State, snareBox3);
			Tombstoning.StateUtils.PreserveState(this.State, snareBox4);
			Tombstoning.StateUtils.PreserveState(this.State, snareBox5);
			Tombstoning.StateUtils.PreserveState(this.State, snareBox6);
			Tombstoning.StateUtils.PreserveState(this.State, snareBox7);
			Tombstoning.StateUtils.PreserveState(this.State, snareBox8);
			Tombstoning.StateUtils.PreserveState(this.State, clapBox1);
			Tombstoning.StateUtils.PreserveState(this.State, clapBox2);
			Tombstoning.StateUtils.PreserveState(this.State, clapBox3);
			Tombstoning.StateUtils.PreserveState(this.State, clapBox4);
			Tombstoning.StateUtils.PreserveState(this.State, clapBox5);
			Tombstoning.StateUtils.PreserveState(this.State, clapBox6);
			Tombstoning.StateUtils.PreserveState(this.State, clapBox7);
			Tombstoning.StateUtils.PreserveState(this.State, clapBox8);
			Tombstoning.StateUtils.PreserveState(this.State, slider1);

			// The marker key tells a later, rebuilt instance that State holds saved controls.
			// Setting the flag to false keeps this same instance from restoring over controls that
			// still hold their values.
			this.isNewInstance = false;
			this.State["PreservingPageState"] = true;
		}

		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);
			// Restores only when both conditions hold. A first visit has no marker, and a page
			// kept in memory has isNewInstance false.
			if (isNewInstance && this.State.ContainsKey("PreservingPageState"))
			{
				Tombstoning.StateUtils.RestoreState(this.State, kickBox1);
				Tombstoning.StateUtils.RestoreState(this.State, kickBox2);
				Tombstoning.StateUtils.RestoreState(this.State, kickBox3);
				Tombstoning.StateUtils.RestoreState(this.State, kickBox4);
				Tombstoning.StateUtils.RestoreState(this.State, kickBox5);
				Tombstoning.StateUtils.RestoreState(this.State, kickBox6);
				Tombstoning.StateUtils.RestoreState(this.State, kickBox7);
				Tombstoning.StateUtils.RestoreState(this.State, kickBox8);
				Tombstoning.StateUtils.RestoreState(this.State, hatBox1);
				Tombstoning.StateUtils.RestoreState(this.State, hatBox2);
				Tombstoning.StateUtils.RestoreState(this.State, hatBox3);
				Tombstoning.StateUtils.RestoreState(this.State, hatBox4);
				Tombstoning.StateUtils.RestoreState(this.State, hatBox5);
				Tombstoning.StateUtils.RestoreState(this.State, hatBox6);
				Tombstoning.StateUtils.RestoreState(this.State, hatBox7);
				Tombstoning.StateUtils.RestoreState(this.State, hatBox8);
				Tombstoning.StateUtils.RestoreState(this.State, snareBox1);
				Tombstoning.StateUtils.RestoreState(this.State, snareBox2);
				Tombstoning.StateUtils.RestoreState(this.State, snareBox3);
				Tombstoning.StateUtils.RestoreState(this.State, snareBox4);
				Tombstoning.StateUtils.RestoreState(this.State, snareBox5);
				Tombstoning.StateUtils.RestoreState(this.State, snareBox6);
				Tombstoning.StateUtils.RestoreState(this.State, snareBox7);
				Tombstoning.StateUtils.RestoreState(this.State, snareBox8);
				Tombstoning.StateUtils.RestoreState(this.State, clapBox1);
				Tombstoning.StateUtils.RestoreState(this.State, clapBox2);
				Tombstoning.StateUtils.RestoreState(this.State, clapBox3);
				Tombstoning.StateUtils.RestoreState(this.State, clapBox4);
				Tombstoning.StateUtils.RestoreState(this.State, clapBox5);
				Tombstoning.StateUtils.RestoreState(this.State, clapBox6);
				Tombstoning.StateUtils.RestoreState(this.State, clapBox7);
				Tombstoning.StateUtils.RestoreState(this.State, clapBox8);
				Tombstoning.StateUtils.RestoreState(this.State, slider1, .5);
			}
		}
	}
}
