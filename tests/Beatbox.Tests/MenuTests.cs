/*
 * Tests of the start menu and of how a project outlives leaving the app. They cover trial against
 * full version, the unsaved copy kept both in phone state and in isolated storage across
 * deactivation, tombstoning and relaunch, and the My projects page. Block names are the zero-based
 * channel and the start in milliseconds, so channel 5 at 10 s is "4;10000". Emulator.Answer sets
 * the reply to the next question before the tap that asks it.
 */
using System;
using BeatBox;
using Microsoft.Phone;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using Xunit;

namespace Beatbox.Tests
{
    public class MenuTests : AppTest
    {
        [Fact]
        public void Launch_ShowsTheTrialMenu()
        {
            string menu = Show();
            AssertPage("/MainPage.xaml");
            // An empty store has nothing to resume, and the trial shows its text in place of My
            // projects.
            Assert.Contains("button btnNewProject \"New project\"", menu);
            Assert.Contains("text tbTrialInfo \"Saved projects are available in the full version.\"", menu);
            Assert.Contains("button btnFreestyle \"Freestyle\"", menu);
            Assert.Contains("button button2 \"About\"", menu);
            Assert.Contains("button button3 \"Drum grid\"", menu);
            Assert.DoesNotContain("Resume project", menu);
            Assert.DoesNotContain("My projects", menu);
        }

        [Fact]
        public void Launch_InTheFullVersion_ShowsMyProjectsWithoutTheTrialText()
        {
            LicenseInformation.FullVersion = true;
            Start();
            Assert.Contains("button button1 \"My projects\"", Show());
            Assert.DoesNotContain("tbTrialInfo", Show());
        }

        [Fact]
        public void NewProject_AsksFirstWhileTheProjectIsUnsaved()
        {
            OpenProject(("s1", 1));
            Emulator.Back();
            Assert.Contains("Resume project", Show());
            // Declines the unsaved-project question, so the menu stays and the project is kept.
            Emulator.Answer(false);
            Emulator.Tap("btnNewProject");
            Assert.Equal(1, Messages("Current project has not been saved since last change."));
            AssertPage("/MainPage.xaml");
            Emulator.Tap("btnResumeProject");
            // The declined New project left s1 in place.
            Assert.Contains("list samplesList [s1]", Show());
            Emulator.Back();
            Emulator.Tap("btnNewProject");
            AssertPage("/ProjectPage.xaml");
            // The second tap goes on to a fresh project with no samples.
            Assert.Contains("list samplesList []", Show());
        }

        [Fact]
        public void AChangeAfterSaving_IsUnsavedAgain_AndResumeKeepsIt()
        {
            LicenseInformation.FullVersion = true;
            OpenProject(("s1", 1));
            Save("demo");
            // Any change after saving makes the project unsaved again, so New project asks once
            // more.
            Place("s1", 5, "10.000");
            Emulator.Back();
            Emulator.Answer(false);
            Emulator.Tap("btnNewProject");
            Assert.Equal(1, Messages("Current project has not been saved since last change."));
            Emulator.Tap("btnResumeProject");
            Assert.Contains("4;10000", Blocks().Keys);
        }

        [Fact]
        public void Resume_RebuildsTheTimelineFromTheProject()
        {
            // Set on the in-memory project before OpenProject stores it, so the restored timeline
            // must rebuild this block.
            App.ProjectInstance._channels[2][TimeSpan.FromMilliseconds(1500)] = "s1";
            OpenProject(("s1", 1), ("s2", 0.5));
            Assert.Contains("list samplesList [s1, s2]", Show());
            // 1.5 s × 34 px gives a left of 51, and the 1 s sample gives a width of 34.
            Assert.Equal(("s1", 51.0, 34.0), Blocks()["2;1500"]);
        }

        [Fact]
        public void DeactivateAndActivate_KeepThePage_AndWriteBothUnsavedCopies()
        {
            OpenProject(("s1", 1));
            Place("s1", 1, "00.000");
            var page = Emulator.Page;
            // The stored copy is removed first, so finding it again proves that Deactivate wrote
            // it.
            IsolatedStorageHelper.RemoveUnsavedProject();
            Emulator.Deactivate();
            var kept = (Project)PhoneApplicationService.Current.State["unsavedProject"];
            Assert.Equal("s1", kept._channels[0][TimeSpan.Zero]);
            Assert.True(IsolatedStorageHelper.UnsavedProjectExists());
            Emulator.Activate();
            // Not tombstoned, so the same page object is shown again.
            Assert.Same(page, Emulator.Page);
            Assert.Contains("0;0", Blocks().Keys);
        }

        [Fact]
        public void Tombstoning_RestoresTheProjectFromPhoneStateBeforeStorage()
        {
            OpenProject(("s1", 1), ("s2", 1));
            Place("s2", 3, "02.000");
            Emulator.Tombstone();
            // Storage is overwritten with an empty project before relaunch. Finding the block on
            // restore proves the phone-state copy is read ahead of storage.
            App.ProjectInstance = new Project();
            IsolatedStorageHelper.SaveUnsavedProject();
            Start();
            AssertPage("/ProjectPage.xaml");
            Assert.Contains("2;2000", Blocks().Keys);
            Emulator.Back();
            // The restored project still counts as unsaved.
            Assert.Contains("Resume project", Show());
        }

        [Fact]
        public void BackOnTheMenu_ClosesTheApp_AndTheNextLaunchRestoresTheUnsavedProject()
        {
            OpenProject(("s1", 1));
            Place("s1", 1, "00.500");
            // Removed so that the check after the double Back shows that closing the app wrote the
            // copy again.
            IsolatedStorageHelper.RemoveUnsavedProject();
            Emulator.Back();
            Emulator.Back();
            Assert.False(Emulator.IsRunning);
            Assert.True(IsolatedStorageHelper.UnsavedProjectExists());
            Start();
            Emulator.Tap("btnResumeProject");
            Assert.Contains("0;500", Blocks().Keys);
        }

        [Fact]
        public void ASavedProject_ClearsBothUnsavedCopies()
        {
            LicenseInformation.FullVersion = true;
            OpenProject(("s1", 1));
            Emulator.Deactivate();
            // Deactivation writes both unsaved copies, and the save after it has to clear them.
            Emulator.Activate();
            Save("song");
            Emulator.Back();
            Emulator.Deactivate();
            Assert.False(PhoneApplicationService.Current.State.ContainsKey("unsavedProject"));
            Assert.False(IsolatedStorageHelper.UnsavedProjectExists());
            Emulator.Activate();
            // Back on the menu closes the app, and a saved project writes no new unsaved copy.
            Emulator.Back();
            Assert.False(IsolatedStorageHelper.UnsavedProjectExists());
        }

        [Fact]
        public void MyProjects_ListsLoadsAndDeletesTheSavedProjects()
        {
            LicenseInformation.FullVersion = true;
            OpenProject(("s1", 1));
            Place("s1", 2, "03.000");
            Save("alpha");
            Save("beta");
            Emulator.Back();
            Emulator.Tap("button1");
            // The order of saved names is not fixed, so both orders are accepted. An empty
            // "selected:" means nothing is picked.
            Assert.Matches("list lbProjects \\[(alpha, beta|beta, alpha)\\] selected: \n", Show());
            Emulator.Tap("btnLoadProject");
            // With nothing selected, load and delete leave the page where it is.
            Emulator.Tap("btnDeleteProject");
            AssertPage("/MyProjectsPage.xaml");
            Emulator.Pick("lbProjects", "alpha");
            Emulator.Tap("btnLoadProject");
            AssertPage("/ProjectPage.xaml");
            // alpha was saved with s1 on channel 2 at 3 s.
            Assert.Contains("1;3000", Blocks().Keys);
            Emulator.Back();
            Emulator.Pick("lbProjects", "beta");
            Emulator.Answer(false);
            // Declining the question that loading asks here keeps the user on My projects.
            Emulator.Tap("btnLoadProject");
            AssertPage("/MyProjectsPage.xaml");
            Emulator.Answer(false);
            // The declined delete keeps beta, and the second tap removes it. Both taps ask, so the
            // question is counted twice.
            Emulator.Tap("btnDeleteProject");
            Assert.Contains("beta", Show());
            Emulator.Tap("btnDeleteProject");
            Assert.Contains("list lbProjects [alpha] selected: \n", Show());
            Assert.Equal(2, Messages("Are you sure you want to delete project \"beta\"?"));
        }

        [Fact]
        public void LoadingAMissingProject_GivesNullAndAMessage()
        {
            // A missing name gives null and shows a message, and does not throw.
            Assert.Null(IsolatedStorageHelper.LoadProject("missing"));
            Assert.Equal(1, Messages("File doesn't exist."));
        }
    }
}
