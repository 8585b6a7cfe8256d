/*
 * Tests of the project page: recording and naming samples, trial limits, placing, moving and
 * removing timeline blocks, Play all, and saving. Block names are the zero-based channel and the
 * start in milliseconds. The timeline draws 34 pixels per second, so a left or width value is
 * seconds × 34. Samples come either from OpenProject as silent audio of exact length or from real
 * recording through the emulator's microphone.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using BeatBox;
using Microsoft.Phone;
using Microsoft.Phone.Marketplace;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace Beatbox.Tests
{
    public class ProjectPageTests : AppTest
    {
        /// <summary>
        /// Shared message text that the overlap cases count.
        /// </summary>
        const string Overlap = "Cannot set sample at this start position, because it overlaps too much";

        /// <summary>
        /// Some names are text boxes and others text blocks, so the box is tried first.
        /// </summary>
        static string Text(string name) => Emulator.Page.FindName(name) is TextBox box ? box.Text : Control<TextBlock>(name).Text;

        [Fact]
        public void Record_LeavesOnlyStop_ThenOffersANameAndListsTheSample()
        {
            Emulator.Tap("btnNewProject");
            Emulator.Tap("btnStartRec");
            Assert.Contains("button btnStopRec", Show());
            Assert.DoesNotContain("btnStartRec", Show());
            Emulator.Wait(2.5);
            Emulator.Tap("btnStopRec");
            // A stopped recording offers the next free default name.
            Assert.Equal("s1", Text("tbSampleName"));
            Emulator.Tap("btnConfirmSampleName");
            Assert.Contains("list samplesList [s1]", Show());
            var sample = Field<Dictionary<string, SoundEffect>>(Emulator.Page, "_samples")["s1"];
            // The lower bound allows the recording to come out up to 30% short.
            Assert.InRange(sample.Duration.TotalSeconds, 0.7 * 2.5, 2.5 + 0.1); // at most one microphone buffer more
        }

        [Fact]
        public void SampleName_EmptyOrInUseIsRefused_AndALongOneIsCut()
        {
            OpenProject(("s1", 1), ("abcdefghijklmnopqrst", 1));
            Record(2.5);
            // "" is refused as empty and "s1" as in use. The 26-letter name is cut to 20 letters,
            // which matches an existing sample and is refused too, so the in-use message is
            // counted twice. The uppercase name is cut and accepted.
            foreach (var name in new[] { "", "s1", "abcdefghijklmnopqrstuvwxyz", "ABCDEFGHIJKLMNOPQRSTUVWXYZ" })
            {
                Emulator.Type("tbSampleName", name);
                Emulator.Tap("btnConfirmSampleName");
            }
            Assert.Equal(1, Messages("Set sample name"));
            Assert.Equal(2, Messages("Sample with this name already exists in your project."));
            Assert.Contains("list samplesList [s1, abcdefghijklmnopqrst, ABCDEFGHIJKLMNOPQRST]", Show());
        }

        [Fact]
        public void Record_InTheTrial_RefusesAFourthSample()
        {
            OpenProject(("s1", 1), ("s2", 1), ("s3", 1));
            Emulator.Tap("btnStartRec");
            // Three samples is the trial's limit, so recording never starts and its button stays.
            Assert.Equal(1, Messages("In trial version you cannot have more than 3 samples in a project"));
            Assert.Contains("button btnStartRec", Show());
        }

        [Fact]
        public void Record_StopsByItselfAfterTenSeconds()
        {
            Emulator.Tap("btnNewProject");
            Emulator.Tap("btnStartRec");
            // Recording ends by itself at 10 s, with a message and the name box already showing
            // s1.
            Emulator.Wait(10.5);
            Assert.Equal(1, Messages("Recorded sample cannot be any longer."));
            Assert.Contains("textbox tbSampleName [s1]", Show());
        }

        [Fact]
        public void Play_PlaysTheSelectedSample()
        {
            OpenProject(("s1", 1));
            WaitForSilence();
            Emulator.Tap("btnPlaySample");
            // Without a selection nothing plays.
            Assert.Equal(0, PlayingSounds());
            Emulator.Pick("samplesList", "s1");
            Emulator.Tap("btnPlaySample");
            Assert.Equal(1, PlayingSounds());
        }

        [Fact]
        public void Add_PlacesABlock_AndLengthensTheProject()
        {
            OpenProject(("s1", 1));
            Assert.True(Place("s1", 2, "01.234"));
            // Channel 2 becomes "1;". The left is 1.234 × 34 = 41.956, and the 1 s sample is 34
            // wide.
            Assert.Equal(("s1", 41.956, 34.0), Blocks()["1;1234"]);
            // Project length is the block's start plus its sample's length: 1.234 + 1 = 2.234 s.
            Assert.Equal(TimeSpan.FromMilliseconds(2234), ProjectLength);
            Assert.Contains("button btnAddSample", Show());
        }

        [Fact]
        public void Add_RefusesBadChannelsStartsAndLengths_AndCancelGoesBack()
        {
            OpenProject(("s1", 1));
            Emulator.Pick("samplesList", "s1");
            Emulator.Tap("btnAddSample");
            // Channels 0, 7 and "x" give three channel messages. "1.000" and "0a.000" fail the
            // two-digit seconds format. At 19.000 the 1 s sample would end at 20.000 and is
            // refused.
            foreach (var (channel, start) in new[] { ("0", "01.000"), ("7", "01.000"), ("x", "01.000"), ("6", "1.000"), ("6", "0a.000"), ("6", "19.000") })
            {
                Emulator.Type("tbChannelIn", channel);
                Emulator.Type("tbStartPosition", start);
                Emulator.Tap("btnConfirmAddSample");
            }
            Assert.Equal(3, Messages("Incorrect channel number choose channel between 1 and 6"));
            Assert.Equal(2, Messages("Incorrect time format."));
            Assert.Equal(1, Messages("The project duration cannot be greater than 20 seconds."));
            // No attempt placed a block, and the add form is still open for Cancel.
            Assert.Empty(Blocks());
            Emulator.Tap("btnResignAddingSample");
            Assert.Contains("button btnPlayAll", Show());
            // 18.999 + 1 s ends at 19.999, just inside the trial limit.
            Assert.True(Place("s1", 1, "18.999"));
        }

        [Fact]
        public void Add_InTheFullVersion_AllowsSixtySeconds()
        {
            LicenseInformation.FullVersion = true;
            OpenProject(("s1", 1));
            Assert.True(Place("s1", 1, "19.000"));
            // 19 + 1 = 20 s is allowed here, but 59 + 1 = 60 s is refused.
            Assert.False(Place("s1", 2, "59.000"));
            Assert.Equal(1, Messages("The project duration cannot be greater than 60 seconds."));
        }

        [Fact]
        public void Add_RefusesOverlapsOfMoreThan200Milliseconds()
        {
            OpenProject(("s1", 1), ("s2", 1), ("s3", 2));
            // Two 1 s blocks running 1.0–2.0 s, one on channel 1 and one on channel 2.
            Assert.True(Place("s1", 1, "01.000"));
            Assert.True(Place("s1", 2, "01.000"));
            // Starting at 1.799 overlaps by 201 ms and is refused, while 1.800 overlaps exactly
            // 200 ms and is accepted.
            Assert.False(Place("s2", 1, "01.799"));
            Assert.True(Place("s2", 1, "01.800"));
            // Ending at 1.201 overlaps by 201 ms, while ending at 1.200 is accepted.
            Assert.False(Place("s2", 2, "00.201"));
            Assert.True(Place("s2", 2, "00.200"));
            Assert.True(Place("s1", 3, "03.000"));
            Assert.False(Place("s3", 3, "02.500")); // covers s1 whole
            Assert.Equal(3, Messages(Overlap));
        }

        [Fact]
        public void TapABlock_ThenSetMovesIt_AndDeleteRemovesIt()
        {
            OpenProject(("s1", 1));
            Place("s1", 1, "01.001"); // its left margin / 34 comes back a tick off
            Emulator.Tap("0;1001");
            // The form shows the block's start, its one-based channel and the sample with its
            // length.
            Assert.Equal(("01.001", "1", "s1 (01.000)"), (Text("tbStartPosition"), Text("tbChannelIn"), Text("tbSampleInfo")));
            Emulator.Type("tbChannelIn", "3");
            Emulator.Type("tbStartPosition", "04.000");
            Emulator.Tap("btnSetAddedSample");
            var (name, block) = Assert.Single(Blocks());
            Assert.StartsWith("2;", name);
            // Moved to channel 3 at 4 s: the name starts "2;" and the left is 4 × 34 = 136. The
            // name's millisecond part is not checked.
            Assert.Equal(136, block.Left);
            // The end is 4 + 1 = 5 s.
            Assert.Equal(TimeSpan.FromSeconds(5), ProjectLength);
            Emulator.Tap(name);
            Emulator.Tap("btnDeleteSample");
            Assert.Empty(Blocks());
            // Deleting the only block brings the length back to zero.
            Assert.Equal(TimeSpan.Zero, ProjectLength);
        }

        [Fact]
        public void Set_OnOverlapOrPastTheLimit_LeavesTheBlockWhereItWas()
        {
            OpenProject(("s1", 1), ("s2", 1));
            Place("s1", 1, "01.000");
            Place("s2", 2, "05.000");
            Emulator.Tap("1;5000");
            Emulator.Type("tbChannelIn", "1");
            Emulator.Type("tbStartPosition", "01.500");
            // At 1.5 s, s2 would overlap s1 (1.0–2.0 s) by 500 ms, so it is refused.
            Emulator.Tap("btnSetAddedSample");
            Assert.Equal(1, Messages(Overlap));
            // The form is reset to the block's old start.
            Assert.Equal("05.000", Text("tbStartPosition"));
            // Channel 2 (index 1) still holds exactly one storyboard, so the refused move neither
            // dropped nor copied the block.
            Assert.Single(Field<List<Storyboard>[]>(Emulator.Page, "_channels")[1]);
            Emulator.Type("tbChannelIn", "2");
            Emulator.Type("tbStartPosition", "19.500");
            // 19.5 + 1 = 20.5 s is past the trial limit.
            Emulator.Tap("btnSetAddedSample");
            Assert.Equal(1, Messages("The project duration cannot be greater than 20 seconds."));
            // The block stays at 5 × 34 = 170, and the length stays 5 + 1 = 6 s.
            Assert.Equal(170, Blocks()["1;5000"].Left);
            Assert.Equal(TimeSpan.FromSeconds(6), ProjectLength);
        }

        [Fact]
        public void Remove_AsksFirst_ThenTakesTheSampleAndAllItsBlocks()
        {
            OpenProject(("s1", 1), ("s2", 1));
            Place("s1", 1, "00.000");
            Place("s1", 2, "05.000");
            Place("s2", 3, "01.000");
            Emulator.Pick("samplesList", "s1");
            Emulator.Answer(false);
            // Declining keeps the sample and all three blocks.
            Emulator.Tap("btnRemoveSample");
            Assert.Equal(3, Blocks().Count);
            Emulator.Tap("btnRemoveSample");
            // The second tap removes s1 and both of its blocks, leaving s2, which ends at 1 + 1 =
            // 2 s.
            Assert.Equal(new[] { "2;1000" }, Blocks().Keys);
            Assert.Contains("list samplesList [s2]", Show());
            Assert.Equal(TimeSpan.FromSeconds(2), ProjectLength);
        }

        [Fact]
        public void PlayAll_PlaysEachSampleAtItsStart_AndStopsAtTheEnd()
        {
            OpenProject(("s1", 0.5), ("s2", 0.5));
            Place("s1", 1, "00.000");
            Place("s2", 2, "00.600");
            Emulator.Tap("btnPlayAll");
            // While playing, a position line is drawn and Play all is hidden.
            Assert.Contains("rectangle line", Show());
            Assert.DoesNotContain("btnPlayAll", Show());
            var played = Field<List<SoundEffectInstance>>(Emulator.Page, "_lstEffectInstances");
            Emulator.Wait(0.3);
            // At 0.3 s only s1, which starts at 0, has been started.
            Assert.Single(played);
            // 0.3 s at 34 px/s would put the line at 10.2 px, and the range allows it to lag down
            // to 0.1 s.
            Assert.InRange(Control<Rectangle>("line").Margin.Left, 34 * 0.1, 34 * 0.3);
            Emulator.Wait(0.5);
            // By 0.8 s, s2's start at 0.6 s has passed as well.
            Assert.Equal(2, played.Count);
            Emulator.Wait(0.5);
            // The project ends at 0.6 + 0.5 = 1.1 s, so by 1.3 s playing has finished.
            Assert.DoesNotContain("rectangle line", Show());
            Assert.Contains("button btnPlayAll", Show());
        }

        [Fact]
        public void PlayAll_StopEndsItEarly()
        {
            OpenProject(("s1", 1));
            Place("s1", 1, "00.500");
            Emulator.Tap("btnPlayAll");
            Emulator.Tap("btnStopPlayAll");
            Emulator.Wait(0.7);
            // Stopping before s1's 0.5 s start means that nothing is ever played.
            Assert.Empty(Field<List<SoundEffectInstance>>(Emulator.Page, "_lstEffectInstances"));
            Assert.DoesNotContain("rectangle line", Show());
        }

        [Fact]
        public void Save_InTheTrial_IsRefused()
        {
            OpenProject(("s1", 1));
            Emulator.Tap("btnSaveProject");
            Assert.Equal(1, Messages("You cannot save projects in trial version"));
            // The name box never appears in the trial.
            Assert.DoesNotContain("tbProjectName", Show());
        }

        [Fact]
        public void Save_AsksBeforeOverwriting_AndTheProjectLoadsBack()
        {
            LicenseInformation.FullVersion = true;
            OpenProject(("s1", 1));
            Place("s1", 4, "02.000");
            Save("");
            // An empty name is refused.
            Assert.Equal(1, Messages("Set project name"));
            Emulator.Type("tbProjectName", "a name longer than twenty");
            // The long name is accepted but cut to its first 20 characters, which the loads below
            // use.
            Emulator.Tap("btnConfirmProjectName");
            Place("s1", 5, "07.000");
            Emulator.Answer(false);
            // The name is taken, and declining the overwrite keeps the first save.
            Save("a name longer than twenty");
            Assert.Equal(1, Messages("Project with this name already exists."));
            var saved = IsolatedStorageHelper.LoadProject("a name longer than t");
            // The first save still holds channel 4 (index 3) at 2 s, channel 5 empty, and a length
            // of 2 + 1 = 3 s.
            Assert.Equal("s1", saved._channels[3][TimeSpan.FromSeconds(2)]);
            Assert.Empty(saved._channels[4]);
            Assert.Equal(TimeSpan.FromSeconds(3), saved._projectDuration);
            // One second of sound is stored as 2 bytes per sample.
            Assert.Equal(2 * Microphone.Default.SampleRate, saved._memoryStreams["s1"].Length);
            Save("a name longer than twenty");
            // This time the overwrite goes ahead and stores the later length, 7 + 1 = 8 s.
            Assert.Equal(TimeSpan.FromSeconds(8), IsolatedStorageHelper.LoadProject("a name longer than t")._projectDuration);
        }

        [Fact]
        public void BackAndResume_KeepEachRecordedSampleAsLongAsItWas()
        {
            Emulator.Tap("btnNewProject");
            Record(2.5);
            Emulator.Tap("btnConfirmSampleName");
            Place("s1", 1, "00.000");
            double width = Blocks()["0;0"].Width;
            Emulator.Back();
            Emulator.Tap("btnResumeProject");
            // A recorded sample's length, and with it the block's width, must survive going
            // through the unsaved copy and Resume.
            Assert.Equal(width, Blocks()["0;0"].Width);
        }
    }
}
