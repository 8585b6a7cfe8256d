/*
 * Tests of the main menu's navigation and rotation, and of the drum grid page. The grid tests tap
 * toggles, pads, the slider and the play button, then read progress, sounding instances and the
 * page's private timer. Timing checks sample the loop half a step after each tick so that reads
 * fall between ticks. The tombstoning tests cover when page state is put back and when it is left
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Microsoft.Phone;
using Tombstoning;
using Xunit;

namespace Beatbox.Tests
{
    public class MenuPagesTests : AppTest
    {
        [Fact]
        public void TheMenuButtons_OpenTheirPages_AndBackReturns()
        {
            // Each pair is tapped from the menu, and Back must land on the menu again before the
            // next button is tried.
            foreach (var (button, uri) in new[] { ("btnFreestyle", "/Freestyle.xaml"), ("button2", "/AboutPage.xaml"), ("button3", "/GridPage.xaml") })
            {
                Emulator.Tap(button);
                AssertPage(uri);
                Emulator.Back();
                AssertPage("/MainPage.xaml");
            }
        }

        [Fact]
        public void TurningThePhone_MovesTheSpeakerLogo()
        {
            var logo = Control<Image>("SpeakerLogo");
            Emulator.Rotate(true);
            // Landscape pins the logo top left, while portrait moves it down to 273 and centres it
            // again.
            Assert.Equal((0.0, 10.0, HorizontalAlignment.Left), (logo.Margin.Left, logo.Margin.Top, logo.HorizontalAlignment));
            Emulator.Rotate(false);
            Assert.Equal((0.0, 273.0, HorizontalAlignment.Center), (logo.Margin.Left, logo.Margin.Top, logo.HorizontalAlignment));
        }
    }

    public class GridPageTests : AppTest
    {
        /// <summary>
        /// Every test in this class starts on the grid page, reached from the menu's third button.
        /// </summary>
        public GridPageTests()
        {
            Emulator.Tap("button3");
        }

        static bool? IsChecked(string name) => Control<ToggleButton>(name).IsChecked;
        static double Progress => Control<ProgressBar>("progressBar1").Value;
        static object PlayContent => Control<Button>("playButton").Content;

        [Fact]
        public void ThePads_PlayTheirSounds()
        {
            WaitForSilence();
            foreach (var pad in new[] { "button1", "button2", "button3", "button4" })
                Emulator.Tap(pad);
            Assert.Equal(4, PlayingSounds());
        }

        [Fact]
        public void Play_StepsThroughTheLoopWithTheCheckedSounds_AndStopStartsItOver()
        {
            Emulator.Tap("kickBox1");
            Emulator.Tap("snareBox1");
            Emulator.Tap("hatBox2");
            // A slider at 100 gives a 0.15 s step (see TheSlider_SetsTheStepTime), which the waits
            // below are built on.
            Emulator.Slide("slider1", 100);
            WaitForSilence();
            Emulator.Tap("playButton");
            Assert.Equal("Stop", PlayContent);
            var progress = new List<double>();
            var sounds = new List<int>();
            // Half a step of offset, so each of the nine reads lands mid-step rather than on a
            // tick.
            Emulator.Wait(0.075);
            for (int step = 0; step < 9; step++)
            {
                Emulator.Wait(0.15);
                progress.Add(Progress);
                sounds.Add(PlayingSounds());
            }
            // Eight steps of 12.5 each show as 12, 25, 37 and so on, so fractions are dropped. The
            // ninth read wraps back to the first step.
            Assert.Equal(new double[] { 12, 25, 37, 50, 62, 75, 87, 100, 12 }, progress);
            // Step one starts kick and snare (2). At step two the hat starts while those two are
            // still sounding (3).
            Assert.Equal(new[] { 2, 3 }, sounds.Take(2));
            Emulator.Tap("playButton");
            // Stop resets both the label and the progress bar at once.
            Assert.Equal(("Play", 0.0), (PlayContent, Progress));
            Emulator.Tap("playButton");
            // 0.225 s is one and a half steps, and reading 12 there shows the loop started over at
            // step one rather than resuming.
            Emulator.Wait(0.225);
            Assert.Equal(12, Progress);
        }

        [Fact]
        public void TheSlider_SetsTheStepTime()
        {
            var timer = Field<DispatcherTimer>(Emulator.Page, "_timer");
            Emulator.Slide("slider1", 100);
            // The fast end of the slider gives 0.15 s and the slow end gives 0.6 s.
            Assert.Equal(0.15, timer.Interval.TotalSeconds, 6);
            Emulator.Slide("slider1", 0);
            Assert.Equal(0.6, timer.Interval.TotalSeconds, 6);
        }

        [Fact]
        public void Tombstoning_KeepsTheTogglesAndTheSlider()
        {
            Emulator.Tap("kickBox3");
            Emulator.Tap("clapBox8");
            Emulator.Slide("slider1", 40);
            Emulator.Tombstone();
            Start();
            AssertPage("/GridPage.xaml");
            // kickBox1 was never tapped, so it must come back unchecked rather than copying its
            // neighbours.
            Assert.Equal((true, true, false), (IsChecked("kickBox3"), IsChecked("clapBox8"), IsChecked("kickBox1")));
            Assert.Equal(40, Control<Slider>("slider1").Value);
        }

        [Fact]
        public void APageKeptInMemory_IsNotRestoredOver_AndAFirstVisitKeepsTheDefaults()
        {
            Emulator.Tap("kickBox1");
            Emulator.Deactivate();
            // The saved state is altered while the page is deactivated. Because the page stays in
            // memory, Activate must not read State back over it.
            Emulator.Page.State["kickBox1"] = false;
            Emulator.Activate();
            Assert.True(IsChecked("kickBox1"));
            Emulator.Back();
            // Leaving and coming back builds a new page, which starts with its default unchecked
            // toggle.
            Emulator.Tap("button3");
            Assert.False(IsChecked("kickBox1"));
        }

        [Fact]
        public void RestoreState_WithoutASavedValue_GivesTheSliderItsDefaultAndLeavesAToggle()
        {
            var state = new Dictionary<string, object>();
            var slider = new Slider { Name = "slider1", Maximum = 100, Value = 40 };
            var toggle = new ToggleButton { Name = "kickBox1", IsChecked = true };
            // With an empty state the slider takes the given default of 0.5, while the toggle
            // keeps the true it already had.
            StateUtils.RestoreState(state, slider, .5);
            StateUtils.RestoreState(state, toggle);
            Assert.Equal((.5, true), (slider.Value, toggle.IsChecked));
        }
    }
}
