/*
 * Base class for the app's tests. Each test object wipes isolated storage and the emulator's state
 * file, resets the license to trial, sends the emulator's output into Out and then launches the
 * app. The helpers drive the phone by control name, and they read results back from the text that
 * Show prints, from the messages in Out, and from private fields through reflection. The app is
 * reached through the static Application.Current, so the assembly runs its tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using BeatBox;
using Microsoft.Phone;
using Microsoft.Phone.Marketplace;
using Microsoft.Xna.Framework.Audio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Beatbox.Tests
{
    // Starts the app as PhoneHost does, through the phone stand-in, on an empty store.
    public abstract class AppTest
    {
        protected readonly StringWriter Out = new StringWriter();
        /// <summary>
        /// One fixed path is shared by every test. The constructor deletes it, so no test resumes
        /// from another's leftover state.
        /// </summary>
        readonly string stateFile = Path.Combine(Path.GetTempPath(), "beatbox-tests-state.xml");

        /// <summary>
        /// Storage and the license are reset before Start because launching reads them. A test that
        /// switches to the full version must therefore call Start again.
        /// </summary>
        protected AppTest()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                foreach (var file in store.GetFileNames())
                    store.DeleteFile(file);
            File.Delete(stateFile);
            LicenseInformation.FullVersion = false;
            Emulator.Out = Out;
            Start();
        }

        // A new process: nothing of the app's memory is kept.
        protected void Start()
        {
            // These static flags would otherwise survive from the previous launch in the same
            // process, so they are reset to look like a fresh process.
            Project.isActive = false;
            Project.isSaved = false;
            Emulator.Start(() => new App(), stateFile);
        }

        protected static App App => (App)Application.Current;
        protected static string Show() => Emulator.Show();
        protected static T Control<T>(string name) => (T)Emulator.Page.FindName(name);
        protected static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        /// <summary>
        /// Relies on Show printing "page &lt;uri&gt;" as its first line.
        /// </summary>
        protected static void AssertPage(string uri) => Assert.StartsWith("page " + uri + "\n", Show());

        // Silent samples of exact lengths, stored as the unsaved project that the next launch
        // restores; then Resume opens them.
        protected void OpenProject(params (string Name, double Seconds)[] samples)
        {
            // Each entry holds (int)(seconds × SampleRate) samples of 2 bytes each. For example,
            // 0.5 s at a 16000 Hz rate gives 8000 samples, or 16000 zero bytes. Truncating before
            // doubling keeps the byte count even.
            foreach (var (name, seconds) in samples)
                App.ProjectInstance._memoryStreams[name] = new byte[(int)(seconds * Microphone.Default.SampleRate) * 2];
            // Writing the unsaved copy and relaunching lets Resume go through the app's normal
            // restore path instead of a page that is already open.
            IsolatedStorageHelper.SaveUnsavedProject();
            Start();
            Emulator.Tap("btnResumeProject");
        }

        protected static void Record(double seconds)
        {
            Emulator.Tap("btnStartRec");
            Emulator.Wait(seconds);
            Emulator.Tap("btnStopRec");
        }

        // Adds a sample to the timeline; when it is refused, Cancel goes back.
        protected static bool Place(string sample, int channel, string start)
        {
            // Success is judged only by the block count going up. Messages are not read, so a
            // refused placement still leaves its message in Out.
            int before = Blocks().Count;
            Emulator.Pick("samplesList", sample);
            Emulator.Tap("btnAddSample");
            Emulator.Type("tbChannelIn", channel.ToString());
            Emulator.Type("tbStartPosition", start);
            Emulator.Tap("btnConfirmAddSample");
            if (Blocks().Count > before)
                return true;
            Emulator.Tap("btnResignAddingSample");
            return false;
        }

        protected static void Save(string name)
        {
            Emulator.Tap("btnSaveProject");
            Emulator.Type("tbProjectName", name);
            Emulator.Tap("btnConfirmProjectName");
        }

        /// <summary>
        /// Counts every match since the test began, so the counts add up over a whole test.
        /// Escaping keeps dots, quotes and question marks in the message literal.
        /// </summary>
        protected int Messages(string text) => Regex.Matches(Out.ToString(), "message: " + Regex.Escape(text)).Count;

        // The timeline blocks that the page shows, by name: sample, left margin and width.
        protected static Dictionary<string, (string Sample, double Left, double Width)> Blocks() =>
            Regex.Matches(Show(), "block (\\S+) \"(.*)\" left (\\S+) width (\\S+)").ToDictionary(m => m.Groups[1].Value,
                m => (m.Groups[2].Value, double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture), double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture)));

        /// <summary>
        /// Read from the open page, so it only has a value while the project page is shown.
        /// </summary>
        protected static TimeSpan ProjectLength => Field<TimeSpan>(Emulator.Page, "_projectDuration");

        // Sounds started with SoundEffect.Play that MonoGame is playing now.
        protected static int PlayingSounds()
        {
            // Reads MonoGame's internal pool by reflection. Instances in that list still count
            // only while their State is Playing, so finished sounds are left out.
            var pool = typeof(SoundEffect).Assembly.GetType("Microsoft.Xna.Framework.Audio.SoundEffectInstancePool");
            var playing = (List<SoundEffectInstance>)pool.GetField("_playingInstances", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            return playing.Count(i => i.State == SoundState.Playing);
        }

        protected static void WaitForSilence()
        {
            // Polls in 0.1 s steps of emulator time with no upper limit. A sound that never ends
            // keeps this loop going.
            while (PlayingSounds() > 0)
                Emulator.Wait(0.1);
        }
    }
}
