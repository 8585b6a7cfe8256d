/*
 * Records microphone clips as raw PCM, places them on a six-channel timeline of fixed width per
 * second, plays the arrangement back in time and copies it into the application's shared project
 * object. Each placement is an empty Storyboard whose Duration holds the start offset and whose
 * TargetName holds the sample name; beginning them all makes each fire Completed at its offset,
 * which plays that sample. A Border in the timeline grid shows each placement, and its left margin
 * and Name are read back later to find the storyboard again. Every user action sets the visible
 * controls through DisableAllControls, so the page moves between modes: record, name, place, move,
 * delete, play and save. _projectDuration tracks the latest sample end and decides when playback
 * stops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Audio;
using System.IO.IsolatedStorage;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Diagnostics;

namespace BeatBox
{
    public partial class ProjectPage : PhoneApplicationPage
    {
        /// <summary>
        /// Six channels map to six grid rows of the timeline; the channel stored in a Border's Name
        /// is read back as a single character, which holds while channels are 0 to 5.
        /// </summary>
        const int ChannelCount = 6;
        /// <summary>
        /// Its SampleRate is used both when recording and when building SoundEffects from the
        /// stored bytes, so recording and playback use the same rate.
        /// </summary>
        Microphone _microphone = Microphone.Default;
        /// <summary>
        /// Microphone buffer length; BufferReady fires about once per this interval while
        /// recording, and the read buffer is sized from it.
        /// </summary>
        TimeSpan _fromMilliseconds = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// Raw mono PCM per sample name; these bytes are what gets copied into the project instance
        /// on save or on leaving the page.
        /// </summary>
        Dictionary<string, MemoryStream> _memoryStreams = new Dictionary<string, MemoryStream>();
        /// <summary>
        /// Instances started during Play all; capped at 12 in channel_Completed and stopped by
        /// btnStopPlayAll_Click.
        /// </summary>
        List<SoundEffectInstance> _lstEffectInstances = new List<SoundEffectInstance>();
        /// <summary>
        /// Playable sound per sample name, keyed like _memoryStreams; its Duration gives a sample's
        /// length for layout, overlap and project-length checks.
        /// </summary>
        Dictionary<string, SoundEffect> _samples = new Dictionary<string, SoundEffect>();
        /// <summary>
        /// One list per channel; each Storyboard is one placed sample, and its Duration is that
        /// sample's start offset.
        /// </summary>
        List<Storyboard>[] _channels = new List<Storyboard>[ChannelCount];

        /// <summary>
        /// Pixels per second on the timeline; e.g. a sample starting at 2 s sits at left margin 68,
        /// and a 1.5 s sample is 51 px wide.
        /// </summary>
        const double TimelineScale = 34;
        /// <summary>
        /// Milliseconds two samples on the same channel may overlap before IsSampleOverlapping
        /// rejects the placement.
        /// </summary>
        const int MiliSecondOverlapBorder = 200;
        /// <summary>
        /// Read buffer for one Microphone.GetData call, allocated when recording starts.
        /// </summary>
        byte[] _buffer;
        /// <summary>
        /// Receives the clip being recorded; once the clip is named, this stream becomes that
        /// sample's entry in _memoryStreams.
        /// </summary>
        MemoryStream _currentMemoryStream;
        /// <summary>
        /// End time of the latest-ending placed sample; playback stops once the stopwatch reaches
        /// it.
        /// </summary>
        TimeSpan _projectDuration = new TimeSpan(0);
        /// <summary>
        /// Limit for any sample's end: 60 s normally and 20 s in trial. It also sets the timeline
        /// width and the number of second labels.
        /// </summary>
        double MaxProjectDurationSeconds = 60;
        string OverlapMsg = "Cannot set sample at this start position, because it overlaps too much some other sample in this channel. Samples can overlap themselves maximally with " + MiliSecondOverlapBorder + " miliseconds. Try selecting other start position or channel.";
        Storyboard _stbToSet; // Storyboard that is awaiting to be changed
        Border _borderToSet; // Timeline border that is awaiting to be changed
        /// <summary>
        /// Also times recordings, which the BufferReady handler ends after 10 s.
        /// </summary>
        Stopwatch _stopWatch = new Stopwatch(); // Used to count duration of playback
        /// <summary>
        /// True between starting and stopping a recording, so leaving the page can stop the
        /// microphone first.
        /// </summary>
        bool isRecording = false;
        public ProjectPage()
        {
            InitializeComponent();
            // The trial limit is applied before any width is computed from it.
            if (App.isTrial)
                MaxProjectDurationSeconds = 20;
            timeLine.ShowGridLines = true;
            // E.g. 60 s × 34 gives 2040 px, or 680 px in trial; the inner grid is 10 px narrower
            // than its border.
            timeLineBorder.Width = MaxProjectDurationSeconds * TimelineScale;
            timeLine.Width = MaxProjectDurationSeconds * TimelineScale - 10;

            // Adds timeline seconds indicators
            for (int i = 0; i < MaxProjectDurationSeconds; i++)
            {
                // One label per whole second, from 0 up to one less than the limit.
                var tb = new TextBlock();
                tb.Text = i.ToString();
                tb.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                // Each label is placed i × 34 px from the timeline's left edge, shifted 2 px left
                // and lifted 25 px above the grid.
                tb.Margin = new Thickness(timeLine.Margin.Left + i * TimelineScale - 2, -25, 0, 0); // do not ask...
                panoramaGrid.Children.Add(tb);
            }
            // Both input boxes get the TimeMinorSec input scope, which picks the on-screen
            // keyboard used for entering values like 05.502.
            tbStartPosition.InputScope = tbChannelIn.InputScope = new InputScope
            {
                Names = { new InputScopeName { NameValue = InputScopeNameValue.TimeMinorSec } }
            };
            // The starting mode shows only playback, save, record, sample buttons and the samples
            // list; every other child of mainGrid is collapsed.
            DisableAllControls(btnPlayAll, btnSaveProject, btnStartRec, btnPlaySample, btnAddSample, btnRemoveSample, 
                borderSamplesList);
        }

        /// <summary>
        /// Create instance variables
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The channel lists are recreated on each navigation to the page, so placements come
            // only from the project instance below.
            base.OnNavigatedTo(e);
            for (int i = 0; i < ChannelCount; i++)
            {
                _channels[i] = new List<Storyboard>();
            }

            // Project.isActive is a static flag set after the first visit; when it is set, the
            // page is rebuilt from the shared ProjectInstance, which OnNavigatingFrom or a save
            // filled.
            if (Project.isActive) // If there is a project instance
            {
                // Clears samples, list entries and sample borders first, so restoring does not add
                // duplicate keys to the dictionaries.
                CleanUp();
                foreach (var name in (Application.Current as App).ProjectInstance._memoryStreams.Keys)
                {
                    // Each stored byte array is wrapped in a non-writable stream and also turned
                    // into a mono SoundEffect at the microphone's sample rate.
                    _memoryStreams.Add(name, new MemoryStream((Application.Current as App).ProjectInstance._memoryStreams[name], false));
                    _samples.Add(name, new SoundEffect((Application.Current as App).ProjectInstance._memoryStreams[name],
                            _microphone.SampleRate, AudioChannels.Mono));
                    samplesList.Items.Add(name);
                }

                for (int i = 0; i < ChannelCount; i++)
                {
                    foreach (var miliSecondsStartPosition in (Application.Current as App).ProjectInstance._channels[i].Keys)
                    {
                        Storyboard effectStb = new Storyboard() { Duration = miliSecondsStartPosition };
                        effectStb.SetValue(Storyboard.TargetNameProperty, (Application.Current as App).ProjectInstance._channels[i][miliSecondsStartPosition] as string);
                        effectStb.Completed += new EventHandler(channel_Completed);
                        // AddSampleToTimeLine builds the storyboard, the border and the channel
                        // entry from the stored name, channel and start.
                        AddSampleToTimeLine((Application.Current as App).ProjectInstance._channels[i][miliSecondsStartPosition], i, miliSecondsStartPosition);
                    }
                }
                // The duration is restored as stored, not recomputed from the placements.
                _projectDuration = (Application.Current as App).ProjectInstance._projectDuration;
            }
            // Marking the project unsaved makes OnNavigatingFrom copy the page state back into the
            // project instance.
            Project.isActive = true;
            Project.isSaved = false;
        }

        /// <summary>
        /// Save instance data for project
        /// </summary>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
            // A recording still running is stopped, so the microphone handler is detached before
            // the page is left.
            if (isRecording)
                btnStopRec_Click(null, null);
            // After a save the project instance already holds this state, so the copy is skipped.
            if (!Project.isSaved)
            {
                (Application.Current as App).ProjectInstance.Clear();
                for (int i = 0; i < ChannelCount; i++)
                {
                    // Each placement becomes an entry keyed by its start offset, with the sample
                    // name as the value.
                    foreach (var stb in _channels[i]) // Go through channels timeline
                    {
                        string sampleName = stb.GetValue(Storyboard.TargetNameProperty) as string;
                        (Application.Current as App).ProjectInstance._channels[i].Add(stb.Duration.TimeSpan, sampleName);
                    }
                }
                // Add samples
                foreach (var sample in _memoryStreams.Keys)
                {
                    (Application.Current as App).ProjectInstance._memoryStreams.Add(sample, _memoryStreams[sample].ToArray());
                }
                // Project duration
                (Application.Current as App).ProjectInstance._projectDuration = _projectDuration;
            }
        }

         #region Add & Remove Sample
        /// <summary>
        /// Runs when the microphone has data and appends the raw PCM bytes that GetData read.
        /// </summary>
        private void _microphone_BufferReady(object sender, EventArgs e)
        {
            // GetData returns the number of bytes it filled, which can be fewer than the buffer
            // holds, so only that many are appended.
            int length = _microphone.GetData(_buffer);
            _currentMemoryStream.Write(_buffer, 0, length);
            // The check runs once per buffer, about every 100 ms, against the stopwatch started
            // with the recording.
            if (_stopWatch.Elapsed >= TimeSpan.FromSeconds(10))
            {
                // The stop handler does not use its arguments, so it can be called directly here.
                btnStopRec_Click(null, null);
                MessageBox.Show("Recorded sample cannot be any longer.");
            }
        }

        private void btnStartRec_Click(object sender, RoutedEventArgs e)
        {
            // The trial build refuses a new recording once three samples exist.
            if (App.isTrial && _samples.Count >= 3)
            {
                MessageBox.Show("In trial version you cannot have more than 3 samples in a project");
                return;
            }
            isRecording = true;
            // The handler added here is removed in btnStopRec_Click; delegates made from the same
            // method on the same object compare equal, so that removal matches.
            _microphone.BufferReady += new EventHandler<EventArgs>(_microphone_BufferReady);
            // BufferDuration must be set before the buffer size is derived from it.
            _microphone.BufferDuration = _fromMilliseconds;
            // The buffer is sized to one BufferDuration of audio, the most that a GetData call
            // reads.
            _buffer = new byte[_microphone.GetSampleSizeInBytes(_microphone.BufferDuration)];
            _currentMemoryStream = new MemoryStream();
            _microphone.Start();
            _stopWatch.Reset();
            _stopWatch.Start();
            // Only the stop button and the samples list stay visible while recording.
            DisableAllControls(btnStopRec, borderSamplesList);

        }

        private void btnStopRec_Click(object sender, RoutedEventArgs e)
        {
            isRecording = false;
            _microphone.BufferReady -= new EventHandler<EventArgs>(_microphone_BufferReady);
            _microphone.Stop();
            _stopWatch.Stop();
            label.Text = "Sample name:";
            // Proposes a default name from the sample count; e.g. with two samples it proposes s3.
            // The clip stays in _currentMemoryStream until the name is confirmed.
            tbSampleName.Text = "s" + (_samples.Count + 1);
            // Shows only the naming controls; btnConfirmSampleName_Click turns the stream into a
            // sample.
            DisableAllControls(label, tbSampleName, btnConfirmSampleName);
        }

        // Checks if other samples are too much overlapping new sample on this channel
        private bool IsSampleOverlapping(string sample, int channelNr, TimeSpan startPosition)
        {
            // Rejects a new sample whose start falls inside an existing sample beyond the allowed
            // overlap, or whose end does, or that covers an existing sample longer than the allowed
            // overlap. Example: an existing sample at 1000 ms lasting 800 ms rejects a start in
            // [1000, 1600) ms, an end in (1200, 1800] ms, and a start before 1000 ms with an end
            // after 1800 ms.
            TimeSpan duration = _samples[sample].Duration;
            // SetAddedSample takes the sample being moved out of its channel before calling this,
            // so the sample is not compared with itself.
            foreach (var stb in _channels[channelNr]) // Go through channels timeline
            {
                // stb.Duration is the existing sample's start, and adding its length gives its
                // end.
                string sampleName = stb.GetValue(Storyboard.TargetNameProperty) as string;
                TimeSpan durationExising = _samples[sampleName].Duration;
                if (startPosition < stb.Duration + durationExising - TimeSpan.FromMilliseconds(MiliSecondOverlapBorder)
                    && startPosition >= stb.Duration) // new start position
                    return true;
                if (startPosition + duration > stb.Duration + TimeSpan.FromMilliseconds(MiliSecondOverlapBorder)
                    && startPosition + duration <= stb.Duration + durationExising) // new end position
                    return true;
                // This rule skips existing samples no longer than the allowed overlap, so a clip
                // of 200 ms or less may be fully covered.
                if (startPosition < stb.Duration && startPosition + duration > stb.Duration + durationExising
                    && durationExising > TimeSpan.FromMilliseconds(MiliSecondOverlapBorder)) // new sample covers the existing one
                    return true;
            }
            // An empty channel never reports an overlap.
            return false;
        }

        /// <summary>
        /// Registers a placement: a storyboard in the channel list plus a gray Border in the
        /// channel's grid row, sized and offset by TimelineScale.
        /// </summary>
        private void AddSampleToTimeLine(string sample, int channelNr, TimeSpan startPosition)
        {
            // The storyboard has no children, and its Duration is the start offset. After Begin
            // its Completed event fires at that offset, and channel_Completed plays the named
            // sample.
            Storyboard effectStb = new Storyboard() { Duration = startPosition };
            effectStb.SetValue(Storyboard.TargetNameProperty, sample);
            effectStb.Completed += new EventHandler(channel_Completed);

            _channels[channelNr].Add(effectStb);
            TimeSpan duration = _samples[sample].Duration;
            Border border = new Border();
            border.Opacity = 0.8;
            border.SetValue(Grid.RowProperty, channelNr);
            // The Name holds channel;start in ms, e.g. 2;1500; only its first character is parsed
            // back, as the channel.
            border.Name = channelNr.ToString() + ";" + startPosition.TotalMilliseconds;
            border.BorderBrush = new SolidColorBrush(Colors.DarkGray);
            border.BorderThickness = new Thickness(4, 4, 4, 4);
            border.Background = new SolidColorBrush(Colors.LightGray);
            // E.g. a 1.5 s sample starting at 2 s gives width 51 and left margin 68.
            border.Width = duration.TotalSeconds * TimelineScale;
            border.VerticalAlignment = VerticalAlignment.Bottom; // bottom
            border.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            Thickness margin = new Thickness(startPosition.TotalSeconds * TimelineScale,0,0,0);
            border.Margin = margin;
            TextBlock tb = new TextBlock();
            tb.Text = sample;
            tb.Foreground = new SolidColorBrush(Colors.Black);
            tb.FontSize = 16;
            tb.VerticalAlignment = System.Windows.VerticalAlignment.Center;// center
            tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            border.Child = tb;
            // Tapping the block selects it for moving or deletion.
            border.MouseLeftButtonDown += new MouseButtonEventHandler(border_MouseLeftButtonDown);

            timeLine.Children.Add(border);
        }

        /// <summary>
        /// Moves a storyboard that is already placed to a new channel and start, and updates the
        /// tapped block held in _borderToSet to match.
        /// </summary>
        private void SetAddedSample(Storyboard effectStb, int channelNr, TimeSpan startPosition)
        {
            // Remove it from _channels determined by border margin, so it won't be counted twice if overlapping
            bool removed = false;
            var oldChannel = new List<Storyboard>();
            foreach (var channel in _channels)
            {
                // The outer loop stops once the storyboard is found; the inner break leaves the
                // list right after Remove, before its enumerator is used again.
                if (removed)
                    break;
                foreach (var stb in channel)
                {
                    if (stb == effectStb)
                    {
                        oldChannel = channel;
                        channel.Remove(stb);
                        removed = true;
                        break;
                    }
                }
            }

            // Overlap is tested while the storyboard is out of every channel list.
            if (IsSampleOverlapping(effectStb.GetValue (Storyboard.TargetNameProperty) as string, channelNr, startPosition))
            {
                // On rejection the storyboard goes back into the list it came from, and the start
                // field shows its unchanged start.
                oldChannel.Add(effectStb);
                tbStartPosition.Text = GetFormattedStartPosition(effectStb.Duration.TimeSpan);
                MessageBox.Show(OverlapMsg);
                return;
            }

            /* Project duration checking */
           TimeSpan oldSamplePostition = effectStb.Duration.TimeSpan + _samples[effectStb.GetValue(Storyboard.TargetNameProperty) as string].Duration;
           // Duration is overwritten only after the old end has been read; both ends feed
           // DetermineProjectDuration.
           effectStb.Duration = startPosition;
           TimeSpan newSamplePosition = effectStb.Duration.TimeSpan + _samples[effectStb.GetValue(Storyboard.TargetNameProperty) as string].Duration;

            // Set the sample in channel
            _channels[channelNr].Add(effectStb);

            // Border set
            _borderToSet.SetValue(Grid.RowProperty, channelNr);
            // This Name uses the channel's new count instead of the start in ms; lookups read only
            // its first character, the channel.
            _borderToSet.Name = channelNr.ToString() + ";" + _channels[channelNr].Count;
            Thickness margin = new Thickness(startPosition.TotalSeconds * TimelineScale, 0, 0, 0);
            _borderToSet.Margin = margin;
            _borderToSet.BorderBrush = new SolidColorBrush(Colors.DarkGray);

            // Clearing the selection ends the move; the next tap selects afresh.
            _stbToSet = null;
            _borderToSet = null;
            // Called after the storyboard is back in a channel, so a rescan sees its new end.
            DetermineProjectDuration(oldSamplePostition, newSamplePosition);
            Project.isSaved = false;
            DisableAllControls(btnStartRec, btnPlaySample, btnAddSample, btnRemoveSample, borderSamplesList, btnPlayAll, btnSaveProject);
        }

        private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Taps are ignored while the playback line is shown, that is, during Play all.
            if (line.Visibility == System.Windows.Visibility.Visible)
                return;
            if (_stbToSet != null || _borderToSet != null) // Set border's border to unselected color if some had been changed but no saving occured
            {
                _borderToSet.BorderBrush = new SolidColorBrush(Colors.DarkGray);
            }
            // Shows the edit form: start and channel inputs, the set button and the delete button.
            DisableAllControls(label, tbStartPosition, btnSetAddedSample, tbChannel, tbChannelIn, tbSampleInfo, btnDeleteSample);
            Border border = sender as Border;
            border.BorderBrush = new SolidColorBrush(Colors.Yellow);
            // E.g. the Name 3;2000 gives channel 3.
            int channelNr = int.Parse(border.Name.Substring(0, 1)); // texts containing "x;y"              
            // The start position is recovered from the left margin, rounded to whole milliseconds
            // as starts are entered, so that the lookup below finds the storyboard's Duration.
            TimeSpan duration = TimeSpan.FromMilliseconds(Math.Round(border.Margin.Left / TimelineScale * 1000));
            label.Text = "Start position:";
            // The info text shows the sample's name and its length in ss.mmm form.
            tbSampleInfo.Text = (border.Child as TextBlock).Text + " (" + GetFormattedStartPosition(_samples[(border.Child as TextBlock).Text].Duration) + ")";
            // Channels are shown to the user as 1 to 6.
            tbChannelIn.Text = (channelNr + 1).ToString();
            tbStartPosition.Text = GetFormattedStartPosition(duration);
            // First needs a storyboard in this channel whose start equals the recovered value
            // exactly; if there is none, it throws.
            _stbToSet = _channels[channelNr].Where(s => s.Duration.TimeSpan == duration).First();
            _borderToSet = border;
        }

        /// <summary>
        /// Formats a time as ss.mmm, the six-character form the confirm handlers parse; e.g. 5.502
        /// s gives 05.502 and 65 ms gives 00.065. Only the Seconds and Milliseconds parts are used,
        /// so whole minutes are dropped and 61 s would show as 01.000.
        /// </summary>
        private string GetFormattedStartPosition(TimeSpan startPosition)
        {
            // Format seconds
            string start = string.Empty;
            if (startPosition.Seconds < 10)
                start += "0";
            start += startPosition.Seconds + ".";
            // Format miliseconds
            if (startPosition.Milliseconds < 100)
            {
                if (startPosition.Milliseconds < 10)
                    start += "00";
                else
                    start += "0";
            }
            start += startPosition.Milliseconds;
            return start;
        }
        #endregion

        #region Project duration
        /// <summary>
        /// Keeps _projectDuration equal to the latest sample end after one sample's end changes
        /// from the old value to the new. Callers pass Zero as the old end when adding and as the
        /// new end when deleting.
        /// </summary>
        private void DetermineProjectDuration(TimeSpan oldSamplePostition, TimeSpan newSamplePosition)
        {
            // A new end beyond the current duration extends the duration directly.
            if (newSamplePosition > _projectDuration)
                _projectDuration = newSamplePosition;
            else if (oldSamplePostition == _projectDuration)
            {
                // The duration can shrink only when the changed sample was the one defining it, so
                // every placement is then rescanned. E.g. a 10 s duration set by a sample that is
                // moved to end at 6 s becomes the next-latest end.
                TimeSpan maxDuration = TimeSpan.Zero;
                foreach (var channel in _channels) // Go through all channels
                {
                    foreach (var stb in channel) // Go through channels timeline
                    {
                        if (stb.Duration + _samples[stb.GetValue(Storyboard.TargetNameProperty) as string].Duration >
                            maxDuration)
                            maxDuration = stb.Duration.TimeSpan + _samples[stb.GetValue(Storyboard.TargetNameProperty) as string].Duration;
                    }
                }
                _projectDuration = maxDuration;
            }
        }
        #endregion

        /// <summary>
        /// Empties all sample state on the page and removes the sample Borders from the timeline,
        /// leaving its other children.
        /// </summary>
        private void CleanUp()
        {
            _memoryStreams.Clear();
            _lstEffectInstances.Clear();
            _samples.Clear();
            samplesList.Items.Clear();
            for (int i = 0; i < timeLine.Children.Count; i++)
            {
                if (timeLine.Children[i] is Border)
                {
                    // Stepping the index back after RemoveAt keeps the next child from being
                    // skipped.
                    timeLine.Children.RemoveAt(i);
                    i--;
                }
            }
            foreach (var channel in _channels)
            {
                // The lists are emptied, not replaced.
                channel.Clear();
            }
        }
        #region Player events
        #region Play all
        private void btnPlayAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var channel in _channels) // Go through all channels
            {
                foreach (var stb in channel) // Go through channels timeline
                {
                    // Begin starts each storyboard's countdown; its Completed event fires after
                    // its start offset and plays the sample.
                    stb.Begin();
                }
            }
            line.Visibility = System.Windows.Visibility.Visible;
            // The play line restarts at the timeline's left edge, with the grid's height.
            line.Margin = new Thickness(0, 0, 0, 0);
            line.Height = timeLine.Height;
            _stopWatch.Reset();
            // The stopwatch is the playback clock that playbackStb_Completed reads.
            _stopWatch.Start();
            ((playbackStb as Storyboard)).Begin();
            // Only the stop button stays visible, so timeline taps and edits cannot run during
            // playback.
            DisableAllControls(btnStopPlayAll);
        }
                
        private void btnStopPlayAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var channel in _channels) // Go through all channels
            {
                foreach (var stb in channel) // Go through channels timeline
                {
                    // Stopping the storyboards keeps samples that have not yet reached their start
                    // from playing.
                    stb.Stop();
                }
            }
            foreach (var effect in _lstEffectInstances)
            {
                // Instances already sounding are stopped, and the list is reset.
                effect.Stop();
            }
            _lstEffectInstances.Clear();
            line.Visibility = System.Windows.Visibility.Collapsed;
            _stopWatch.Stop();
            DisableAllControls(btnPlayAll, btnSaveProject, btnStartRec, btnPlaySample, btnAddSample, btnRemoveSample, borderSamplesList);
        }
        #endregion

        #region Player events
        private void channel_Completed(object sender, EventArgs e)
        {
            // At most 12 instances are kept; the oldest is disposed, which stops it, when a new one
            // is added.
            if (_lstEffectInstances.Count >= 12) // We create 12 instances, so that some sounds can already be preloaded
            {
                _lstEffectInstances[0].Dispose();
                _lstEffectInstances.RemoveAt(0);
            }
            // The sender is the storyboard that reached its start, and its TargetName selects the
            // sample. A new instance is made for each playback, so one sample can sound several
            // times at once.
            _lstEffectInstances.Add(_samples[(sender as Storyboard).GetValue(Storyboard.TargetNameProperty) as string].CreateInstance());
            ((_lstEffectInstances.Last())).Play();
        }

        /// <summary>
        /// Runs each time the page's playbackStb finishes. It moves the play line to the
        /// stopwatch's position and begins the storyboard again, forming a loop.
        /// </summary>
        private void playbackStb_Completed(object sender, EventArgs e)
        {
            // Make play line with correct value, sincronize with "countdown" stopwatch 
            double seconds = _stopWatch.Elapsed.TotalSeconds;
            // Playback ends once elapsed time reaches the latest sample end; an empty project has
            // zero duration, so the first pass ends it.
            if (seconds >= _projectDuration.TotalSeconds)
            {
                line.Visibility = Visibility.Collapsed;
                _stopWatch.Stop();
                (playbackStb as Storyboard).Stop();
                btnStopPlayAll_Click(null, null);
                return;
            }
            // E.g. 2.5 s elapsed puts the line at 85 px.
            line.Margin = new Thickness(seconds * TimelineScale, 0, 0, 0);
            (playbackStb as Storyboard).Begin();
        }
        #endregion
        #endregion

        #region Samples playing
        private void btnPlaySample_Click(object sender, RoutedEventArgs e)
        {
            //return if nothing is selected
            if (samplesList.SelectedItem == null)
                return;
            // Plays the clip directly with SoundEffect.Play; it is not added to
            // _lstEffectInstances, so Stop all does not stop it.
            if (_samples.Keys.Contains(samplesList.SelectedItem.ToString()))
                _samples[samplesList.SelectedItem.ToString()].Play();
        }
        #endregion

        #region Add sample
        private void btnAddSample_Click(object sender, RoutedEventArgs e)
        {
            if (samplesList.SelectedItem == null)
                return;
            // Switches to the placement form, whose channel and start fields
            // btnConfirmAddSample_Click reads.
            label.Text = "Start position:";
            tbSampleInfo.Text = samplesList.SelectedItem.ToString() + " (" + GetFormattedStartPosition(_samples[samplesList.SelectedItem.ToString()].Duration) + ")";
            DisableAllControls(label, tbStartPosition, btnConfirmAddSample, tbChannel, tbChannelIn,
                tbSampleInfo, btnResignAddingSample);
        }

        private void btnConfirmAddSample_Click(object sender, RoutedEventArgs e)
        {
            int channelNr;
            string errorMsg = "Incorrect channel number choose channel between 1 and " + ChannelCount;
            if (!int.TryParse(tbChannelIn.Text, out channelNr))
            {
                MessageBox.Show(errorMsg);
                return;
            }
            // Users enter channels 1 to 6; the value becomes 0-based where it is used as an index.
            if (channelNr > ChannelCount || channelNr < 1)
            {
                MessageBox.Show(errorMsg);
                return;
            }
            int seconds, milliseconds;
            string errorMsgStart = "Incorrect time format. The time must be in format \"ss.mmm\", where ss = seconds and mmm = miliseconds. For example: 05.502 (5 seconds and 502 miliseconds)";
            // The start must be exactly ss.mmm; e.g. 05.502 parses as 5 s plus 502 ms.
            if (tbStartPosition.Text.Length != 6 || tbStartPosition.Text[2] != '.')
            {
                MessageBox.Show(errorMsgStart);
                return;
            }
            if (!int.TryParse(tbStartPosition.Text.Substring(0, 2), out seconds) ||
                !int.TryParse(tbStartPosition.Text.Substring(3, 3), out milliseconds))
            {
                MessageBox.Show(errorMsgStart);
                return;
            }
            TimeSpan startPosition = TimeSpan.FromSeconds(seconds) + TimeSpan.FromMilliseconds(milliseconds);

            // The sample must end before the limit; e.g. in trial, a 2 s sample at 18.000 ends at
            // 20 s and is refused.
            if (startPosition + _samples[samplesList.SelectedItem.ToString()].Duration >= TimeSpan.FromSeconds(MaxProjectDurationSeconds))
            {
                MessageBox.Show("The project duration cannot be greater than " + (int)MaxProjectDurationSeconds + " seconds.");
                return;
            }

            if (IsSampleOverlapping(samplesList.SelectedItem.ToString(), channelNr - 1, startPosition))
            {
                MessageBox.Show(OverlapMsg);
                return;
            }
            AddSampleToTimeLine(samplesList.SelectedItem.ToString(), channelNr - 1, startPosition);
            // With Zero as the old end, a new end past the current duration extends it.
            DetermineProjectDuration(TimeSpan.Zero, _samples[samplesList.SelectedItem.ToString()].Duration + startPosition);
            Project.isSaved = false;
            DisableAllControls(btnStartRec, btnPlaySample, btnAddSample, btnRemoveSample, borderSamplesList, btnPlayAll, btnSaveProject);
        }

        private void btnConfirmSampleName_Click(object sender, RoutedEventArgs e)
        {
            string name = tbSampleName.Text;
            // Empty names are refused.
            if (name == string.Empty)
            {
                MessageBox.Show("Set sample name");
                return;
            }
            // The name is cut to 20 characters before the uniqueness check, so the check sees the
            // name that is stored.
            if (name.Length > 20)
                name = name.Substring(0, 20);
            if (!_samples.Keys.Contains(name))
            {
                // GetBuffer exposes the stream's backing array, which can be longer than the data,
                // so the count is limited to the stream's Length.
                SoundEffect correctSample = new SoundEffect(_currentMemoryStream.GetBuffer(), 0, (int)_currentMemoryStream.Length,
                   _microphone.SampleRate, AudioChannels.Mono, 0, 0);
                // The stream object itself is stored; the next recording start makes a new one, so
                // later recordings do not write into it.
                _memoryStreams.Add(name, _currentMemoryStream);
                _samples.Add(name, correctSample);
                samplesList.Items.Add(name);
                Project.isSaved = false;
                DisableAllControls(btnStartRec, btnPlaySample, btnAddSample, btnRemoveSample, borderSamplesList, btnPlayAll, btnSaveProject);
            }
            else
                MessageBox.Show("Sample with this name already exists in your project.");
        }

        /// <summary>
        /// Validates the edit form as btnConfirmAddSample_Click does, then moves the tapped sample
        /// held in _stbToSet through SetAddedSample.
        /// </summary>
        private void btnSetAddedSample_Click(object sender, RoutedEventArgs e)
        {
            int channelNr;
            string errorMsg = "Incorrect channel number choose channel between 1 and " + ChannelCount;
            if (!int.TryParse(tbChannelIn.Text, out channelNr))
            {
                MessageBox.Show(errorMsg);
                return;
            }
            if (channelNr > ChannelCount || channelNr < 1)
            {
                MessageBox.Show(errorMsg);
                return;
            }

            int seconds, milliseconds;
            string errorMsgStart = "Incorrect time format. The time must be in format \"ss.mmm\", where ss = seconds and mmm = miliseconds. For example: 05.502 (5 seconds and 502 miliseconds)";
            if (tbStartPosition.Text.Length != 6 || tbStartPosition.Text[2] != '.')
            {
                MessageBox.Show(errorMsgStart);
                return;
            }
            if (!int.TryParse(tbStartPosition.Text.Substring(0, 2), out seconds) ||
                !int.TryParse(tbStartPosition.Text.Substring(3, 3), out milliseconds))
            {
                MessageBox.Show(errorMsgStart);
                return;
            }
            TimeSpan startPosition = TimeSpan.FromSeconds(seconds) + TimeSpan.FromMilliseconds(milliseconds);

            // The limit check uses the selected storyboard's sample length with the new start.
            if (startPosition + _samples[_stbToSet.GetValue(Storyboard.TargetNameProperty) as string].Duration >= TimeSpan.FromSeconds(MaxProjectDurationSeconds))
            {
                MessageBox.Show("The project duration cannot be greater than " + (int)MaxProjectDurationSeconds + " seconds.");
                return;
            }
            SetAddedSample(_stbToSet, channelNr - 1, startPosition);
        }
        #endregion

        #region Remove sample
        /// <summary>
        /// Deletes the one placement selected by a tap; without a selection nothing happens.
        /// </summary>
        private void btnDeleteSample_Click(object sender, RoutedEventArgs e)
        {
            if (_stbToSet == null)
                return;
            int channelNr = 0;
            // Remove from timeline
            foreach (var child in timeLine.Children)
            {
                // The channel is read from the selected Border's Name before the Border is
                // removed.
                if (child as Border == _borderToSet)
                {
                    channelNr = int.Parse((child as Border).Name.Substring(0, 1));
                    timeLine.Children.Remove(child);
                    // Breaking right after Remove ends enumeration of the collection that was just
                    // changed.
                    break;
                }
            }
            // Remove from channels
            foreach (var stb in _channels[channelNr])
            {
                if (stb == _stbToSet)
                {
                    _channels[channelNr].Remove(stb);
                    break;
                }
            }   
            TimeSpan startPosition = _stbToSet.Duration.TimeSpan;
            // The deleted sample's end is passed as the old end and Zero as the new end, so the
            // duration is rescanned only if that sample defined it.
            DetermineProjectDuration(startPosition + _samples[_stbToSet.GetValue(Storyboard.TargetNameProperty) as string].Duration,
                TimeSpan.Zero);

            _stbToSet = null;
            _borderToSet = null;
            Project.isSaved = false;
            DisableAllControls(btnStartRec, btnPlaySample, btnAddSample, btnRemoveSample, borderSamplesList, btnPlayAll, btnSaveProject);
        }

        /// <summary>
        /// Removes a sample from the project: every Border showing its name, every storyboard
        /// naming it, then its stream, sound and list entry.
        /// </summary>
        private void btnRemoveSample_Click(object sender, RoutedEventArgs e)
        {
            if (samplesList.SelectedItem == null)
                return;
            if (MessageBox.Show("Do you want to completely remove this sample from project and its instances from timeline?", string.Empty, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                string name = samplesList.SelectedItem.ToString();
                // Remove from timeline
                for (int i = 0; i < timeLine.Children.Count; i++)
                {
                    // Borders are matched by their TextBlock text, which AddSampleToTimeLine sets
                    // to the sample name.
                    if (timeLine.Children[i] is Border && (timeLine.Children[i] as Border).Child as TextBlock != null
                        && ((timeLine.Children[i] as Border).Child as TextBlock).Text == name)
                    {
                        timeLine.Children.RemoveAt(i);
                        i--;
                    }
                }
                // Remove from channels
                foreach (var channel in _channels)
                {
                    for (int i = 0; i < channel.Count; i++)
                    {
                        if (channel[i].GetValue(Storyboard.TargetNameProperty) as string == name)
                        {
                            channel.RemoveAt(i);
                            i--;
                        }
                    }
                }
                /* project duration determination If needed */
                // Detemine new project duration, very stupid though
                TimeSpan maxDuration = TimeSpan.Zero;
                // All placements of this name are gone by now, so the rescan reads only the
                // remaining samples' lengths.
                foreach (var channel in _channels) // Go through all channels
                {
                    foreach (var stb in channel) // Go through channels timeline
                    {
                        if (stb.Duration + _samples[stb.GetValue(Storyboard.TargetNameProperty) as string].Duration >
                            maxDuration)
                            maxDuration = stb.Duration.TimeSpan + _samples[stb.GetValue(Storyboard.TargetNameProperty) as string].Duration;
                    }
                }
                _projectDuration = maxDuration;

                _memoryStreams.Remove(name);
                _samples.Remove(name);
                // The list entry is removed by the selected index, which is the item whose name
                // was used above.
                samplesList.Items.RemoveAt(samplesList.SelectedIndex);
                Project.isSaved = false;
            }
        }

        #endregion

        private void btnResignAddingSample_Click(object sender, RoutedEventArgs e)
        {
            // Cancels placement and returns to the default set of visible controls.
            DisableAllControls(btnStartRec, btnPlaySample, btnAddSample, btnRemoveSample, borderSamplesList, btnPlayAll, btnSaveProject);

        }

        private void btnSaveProject_Click(object sender, RoutedEventArgs e)
        {
            // The trial build cannot save projects.
            if (App.isTrial) // No saving in trial
            {
                MessageBox.Show("You cannot save projects in trial version");
                return;
            }
            DisableAllControls(tbProjectNameLabel, tbProjectName, btnConfirmProjectName);
            // A missing name is shown as empty text, so the field can be filled in.
            if ((Application.Current as App).ProjectInstance.Name == null)
                (Application.Current as App).ProjectInstance.Name = string.Empty;
            tbProjectName.Text = (Application.Current as App).ProjectInstance.Name;
        }

        private void btnConfirmProjectName_Click(object sender, RoutedEventArgs e)
        {
            if (tbProjectName.Text == string.Empty)
            {
                MessageBox.Show("Set project name");
                return;
            }
            string name = tbProjectName.Text;
            // Names are cut to 20 characters before the existence check, so the check uses the
            // name that gets saved.
            if (name.Length > 20)
                name = name.Substring(0, 20);
            // An existing project with this name is overwritten only after the user confirms.
            if (IsolatedStorageHelper.ProjectExists(name))
            {
                if (MessageBox.Show("Project with this name already exists. Do you want to overwrite it?", string.Empty, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                    return;
            }

            (Application.Current as App).ProjectInstance.Clear();
            (Application.Current as App).ProjectInstance.Name = name;
            // The same copy as in OnNavigatingFrom: placements keyed by start, raw bytes per
            // sample, then the duration.
            for (int i = 0; i < ChannelCount; i++)
            {
                foreach (var stb in _channels[i]) // Go through channels timeline
                {
                    string sampleName = stb.GetValue(Storyboard.TargetNameProperty) as string;
                    (Application.Current as App).ProjectInstance._channels[i].Add(stb.Duration.TimeSpan, sampleName);
                }
            }
            // Add samples
            foreach (var sample in _memoryStreams.Keys)
            {
                (Application.Current as App).ProjectInstance._memoryStreams.Add(sample, _memoryStreams[sample].ToArray());
            }
            // Project duration
            (Application.Current as App).ProjectInstance._projectDuration = _projectDuration;
            // Safe the project in isolatedstorage
            IsolatedStorageHelper.SaveProject(name);
            // Marking the project saved lets OnNavigatingFrom skip copying it again.
            Project.isSaved = true;
            DisableAllControls(btnStartRec, btnPlaySample, btnAddSample, btnRemoveSample, borderSamplesList, btnPlayAll, btnSaveProject);
        }

        // Disables all controls on page except the spcified ones (exceptionControls)
        private void DisableAllControls(params UIElement[] exceptionControls)
        {
            // Despite the name, the listed controls are made Visible and every other direct child
            // of mainGrid is Collapsed, so each call fully sets which controls show.
            foreach (var control in mainGrid.Children)
            {
                if (!exceptionControls.Contains(control))
                    control.Visibility = Visibility.Collapsed;
                else
                    control.Visibility = Visibility.Visible;
            }
        }

        // Enables all controls on page except the spcified ones
        private void EnableAllControls(params UIElement[] exceptionControls)
        {
            // The inverse of DisableAllControls: the listed controls collapse and all other
            // children of mainGrid show.
            foreach (var control in mainGrid.Children)
            {
                if (!exceptionControls.Contains(control))
                    control.Visibility = Visibility.Visible;
                else
                    control.Visibility = Visibility.Collapsed;
            }
        }
    }
}
