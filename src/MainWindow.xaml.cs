/*
 * Drives voice changing of an audio file through the shared ADSPEngine.Instance: the user opens a
 * file, moves the pitch, speed and volume sliders, plays, pauses or stops it, and saves the
 * result. The Play, Pause and Stop buttons keep their state in their Background brush. A button
 * showing its inactive image counts as disabled, and its click handler returns early instead of
 * relying on IsEnabled. The engine's PropertyChanged event updates the clock and, on PlayDone,
 * restores the idle buttons. Playback, stop, slider and reset handlers turn Save on or off
 * depending on whether pitch or speed differ from neutral.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using WPFSoundVisualizationLib;

namespace FreeVoiceChanger
{
	public partial class MainWindow : Window
	{ 
		/// <summary>
		/// These hold the two images of each button. Handlers compare Background against these
		/// exact instances by reference, so a button's state is whichever brush of its pair was
		/// last assigned.
		/// </summary>
		private ImageBrush playActiveBrush, playInactiveBrush, pauseActiveBrush, pauseInactiveBrush, stopActiveBrush, stopInactiveBrush;

		public MainWindow()
		{
			this.InitializeComponent();

            //Initialize Background Color of Button
            playActiveBrush = new ImageBrush();
            playActiveBrush.ImageSource = new BitmapImage(new Uri("Resources\\PlayButton.png", UriKind.Relative));

            playInactiveBrush = new ImageBrush();
            playInactiveBrush.ImageSource = new BitmapImage(new Uri("Resources\\PlayButton(Inactive).png", UriKind.Relative));

            pauseActiveBrush = new ImageBrush();
            pauseActiveBrush.ImageSource = new BitmapImage(new Uri("Resources\\Pause.png", UriKind.Relative));

            pauseInactiveBrush = new ImageBrush();
            pauseInactiveBrush.ImageSource = new BitmapImage(new Uri("Resources\\Pause(Inactive).png", UriKind.Relative));

            stopActiveBrush = new ImageBrush();
            stopActiveBrush.ImageSource = new BitmapImage(new Uri("Resources\\Stop.png", UriKind.Relative));

            stopInactiveBrush = new ImageBrush();
            stopInactiveBrush.ImageSource = new BitmapImage(new Uri("Resources\\Stop(Inactive).png", UriKind.Relative));

            // All three buttons start inactive, so every click is ignored until a file is opened
            // and Play gets its active brush.
            PlayButton.Background = playInactiveBrush;
            PauseButton.Background = pauseInactiveBrush;
            StopButton.Background = stopInactiveBrush;

            // Nothing is loaded and nothing has changed yet, so there is nothing to save.
            SaveFileMenuItem.IsEnabled = false;
            SaveButton.IsEnabled = false;

            // Get a reference to the engine 
			ADSPEngine engine = ADSPEngine.Instance;

			// Wire up the engine to the UI
            engine.PropertyChanged += ADSPEnginePropertyChanged;
			LoadExpressionDarkTheme();

			// Wire the engine to the Visualization controls
			spectrumAnalyzer.RegisterSoundPlayer(engine);
			// Both visualization controls are registered with the same singleton that the buttons
			// drive, so they follow whatever file is currently open.
			waveformTimeline.RegisterSoundPlayer(engine);

            this.Title = "Free Voice Changer";
		}

        #region ADSPEngine OBSERVABLE PROPERTY CHANGED HANDLERS
        /// <summary>
        /// Values are read back from the singleton rather than from sender. Property names other
        /// than the two handled cases are ignored.
        /// </summary>
        private void ADSPEnginePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ADSPEngine engine = ADSPEngine.Instance;

            switch (e.PropertyName)
            {
                case "ChannelPosition":
                    {
                        // ChannelPosition is in seconds; for example, 75.5 is shown as 00:01:15.5.
                        clockDisplay.Time = TimeSpan.FromSeconds(engine.ChannelPosition);
                    }
                    break;

                case "PlayDone":
                    {
                        // When playback finishes, the window returns to the idle state: Play
                        // active, Pause and Stop inactive, and Open and Save available.
                        PlayButton.Background = playActiveBrush;
                        PlayButton.Foreground = playActiveBrush;
                        PauseButton.Background = pauseInactiveBrush;
                        StopButton.Background = stopInactiveBrush;

                        OpenFileMenuItem.IsEnabled = true;
                        SaveFileMenuItem.IsEnabled = true;
                        SaveButton.IsEnabled = true;
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region THEME SELECTION METHODS
        private void LoadExpressionDarkTheme()
        {
            // Clearing first keeps only one theme dictionary merged, so switching themes replaces
            // the styles instead of layering them.
            this.Resources.MergedDictionaries.Clear();
            ResourceDictionary dict = Application.LoadComponent(new Uri("ExpressionDark.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(dict);
        }

        private void LoadExpressionLightTheme()
        {
            this.Resources.MergedDictionaries.Clear();
            ResourceDictionary dict = Application.LoadComponent(new Uri("ExpressionLight.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(dict);
        }

        #endregion

        #region OPEN FILE PROCEDURE
        /// <summary>
        /// Method for open audio file and initializing
        /// </summary>
        private void OpenFileProc(Microsoft.Win32.OpenFileDialog openDialog)
        {
            WaitForm waitForm = new WaitForm();
            waitForm.Show ();
            // The wait form is refreshed before the engine call so that it can draw before
            // OpenFile, which runs on this same thread, returns.
            waitForm.Refresh();
            ADSPEngine.Instance.OpenFile(openDialog.FileName);
            // For example, for "C:\a\b.mp3" LastIndexOf returns 4, so the name starts at 5 and is
            // "b.mp3". A path with no backslash gives -1 + 1 = 0, which keeps the whole string.
            int nameStart = openDialog.FileName.LastIndexOf('\\') + 1;
            string filename = openDialog.FileName.Substring(nameStart, openDialog.FileName.Length - nameStart);
        
            this.Title = "Free Voice Changer - " + filename;
            waitForm.Hide();
        }

        /// <summary>
        /// Method for open audio file
        /// </summary>
        private void OpenFile()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

            // Filter entries come in label|pattern pairs, and the first pair, covering all four
            // formats, is selected by default.
            dialog.Filter = "Audio Files|*.mp3;*.m4a;*.wav;*.wma|Mpeg3 Audio|*.mp3|Mpeg4 Audio|*.m4a|Wave Sound|*.wav|Windows Media Audio|*.wma";

            if (dialog.ShowDialog() == true)
            {
                // Play shows its inactive brush while playback runs (and before any file is open).
                // In that case any running playback is stopped before the new file replaces it.
                if (PlayButton.Background == playInactiveBrush)
                {
                    if (ADSPEngine.Instance.CanStop)
                    {
                        ADSPEngine.Instance.Stop();
                        PlayButton.Background = playActiveBrush;
                        PauseButton.Background = pauseInactiveBrush;
                        StopButton.Background = stopInactiveBrush;
                    }
                }

                OpenFileProc(dialog);

                PlayButton.Background = playActiveBrush;
                PauseButton.Background = pauseInactiveBrush;
                StopButton.Background = stopInactiveBrush;

                // Setting a slider's Value raises its ValueChanged handler only if the value
                // actually changes. That is why setPitch and setSpeed are also called directly
                // here.
                trackBarPitch.Value = 0;
                ADSPEngine.Instance.setPitch(0);
                lblPitch.Content = string.Format("Pitch: {0}(semitone)", 0);

                trackBarSpeed.Value = 8;
                ADSPEngine.Instance.setSpeed(1);
                lblSpeed.Content = string.Format("Speed: {0}%", 100);

                // This must come after the slider resets, because their ValueChanged handlers turn
                // Save on whenever the engine can play.
                SaveFileMenuItem.IsEnabled = false;
                SaveButton.IsEnabled = false;
            }
        }
        #endregion

        #region MOUSE CLICK HANDLERS for Play, Pause, Stop BUTTON
        /// <summary>
        /// Mouse click event handler of Play button
        /// </summary>
        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // in case double-clicked
            if (PlayButton.Background == playInactiveBrush)
            {
                return;
            }

            if (ADSPEngine.Instance.CanPlay)
            {
                ADSPEngine.Instance.Play();
                // While playing, Play is inactive and Pause and Stop are active; Save stays off so
                // that nothing is saved mid-playback.
                PlayButton.Background = playInactiveBrush;
                PauseButton.Background = pauseActiveBrush;
                StopButton.Background = stopActiveBrush;

                SaveFileMenuItem.IsEnabled = false;
                SaveButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Mouse click event handler of Pause button
        /// </summary>
        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            // in case double-clicked
            if (PauseButton.Background == pauseInactiveBrush)
            {
                return;
            }

            if (ADSPEngine.Instance.CanPause)
            {
                ADSPEngine.Instance.Pause();
                // Paused: Play becomes active again so that it can resume, and Stop remains
                // usable.
                PlayButton.Background = playActiveBrush;
                PauseButton.Background = pauseInactiveBrush;
                StopButton.Background = stopActiveBrush;
            }
        }

        /// <summary>
        /// Mouse click event handler of Stop button
        /// </summary>
        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            // in case double-clicked
            if (StopButton.Background == stopInactiveBrush)
            {
                return;
            }

            if (ADSPEngine.Instance.CanStop)
            {
                ADSPEngine.Instance.Stop();
                PlayButton.Background = playActiveBrush;
                PauseButton.Background = pauseInactiveBrush;
                StopButton.Background = stopInactiveBrush;

                OpenFileMenuItem.IsEnabled = true;
                if (trackBarSpeed != null && trackBarPitch != null)
                {
                    // Speed step 8 (100%) together with pitch 0 means the audio is unchanged, so
                    // Save stays off; any other combination enables it.
                    if ((int)trackBarSpeed.Value == 8 && (int)trackBarPitch.Value == 0)
                    {
                        SaveFileMenuItem.IsEnabled = false;
                        SaveButton.IsEnabled = false;
                    }
                    else
                    {
                        SaveFileMenuItem.IsEnabled = true;
                        SaveButton.IsEnabled = true;
                    }
                }
            }
        }
        #endregion

        #region TRACK BAR VALUE CHANGE HANDLER
        /// <summary>
        /// Value change event handler of Speed trackbar
        /// </summary>
        private void trackBarSpeed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int step = (int)e.NewValue;

            double speed;
            if (step >= 8)
            {
                // Steps 8 and up add 25% per step; for example, step 10 gives 1.0 + 0.25 * 2 =
                // 1.5, shown as "Speed: 150%".
                speed = 1.0 + (0.25 * (step - 8));
            }
            else
            {
                // Steps below 8 slow the audio; for example, step 0 gives 1/3 (shown as 33%), step
                // 4 gives 1/2 (50%) and step 7 gives 1/1.25 = 0.8 (80%). At step 8 both formulas
                // give 1.0, so the mapping is continuous.
                speed = (1.0 / (3.0 - (0.25 * step)));
            }
            ADSPEngine.Instance.setSpeed((float)speed);
            lblSpeed.Content = string.Format("Speed: {0}%", (int)(speed * 100.0F));        

            // Before a file can play, the speed still reaches the engine and the label, but Save
            // is left untouched.
            if (!ADSPEngine.Instance.CanPlay) return;

            // The null checks guard against the handler running during InitializeComponent, when
            // named fields that come later in the XAML may still be unset.
            if (trackBarSpeed != null && trackBarPitch != null)
            {
                SaveFileMenuItem.IsEnabled = true;
                SaveButton.IsEnabled = true;
            }          
        }

        /// <summary>
        /// Value change event handler of Pitch trackbar
        /// </summary>
        private void trackBarPitch_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is truncated to whole semitones and passed on as-is, with 0 meaning
            // no pitch shift.
            ADSPEngine.Instance.setPitch((int)e.NewValue);            
            lblPitch.Content = string.Format("Pitch: {0}(semitone)", (int)e.NewValue);

            if (!ADSPEngine.Instance.CanPlay) return;         

            if (trackBarSpeed != null && trackBarPitch != null)
            {
                SaveFileMenuItem.IsEnabled = true;
                SaveButton.IsEnabled = true;
            }           
        }
        #endregion

        #region FILE MENU CLICK HANDLERS
        /// <summary>
        /// OpenFile menu
        /// </summary>
        private void OpenFileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenFile();
        }

        /// <summary>
        /// SaveFile menu
        /// </summary>
        private void SaveFileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            dlg.Filter = "Audio Files|*.mp3;*.m4a;*.wav;*.wma|MP3|*.mp3|Mpeg4 Audio|*.m4a|Wave Sound|*.wav|Windows Media Audio|*.wma";

            // Show save file dialog box
            if (dlg.ShowDialog() == true)
            {
                // The chosen path, including its extension, is handed to the engine unchanged.
                ADSPEngine.Instance.SaveFile(dlg.FileName);
            }
        }
        #endregion        
        #region EXIT MENU CLICK HANDLERS
        /// <summary>
        /// Exit menu event handler
        /// </summary>
        private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region ABOUT MENU CLICK HANDLERS
        /// <summary>
        /// About menu event handler
        /// </summary>
        private void AboutMenu_Click(object sender, RoutedEventArgs e)
        {
            // The address is started as a process, which relies on shell execution to open it.
            System.Diagnostics.Process.Start("http://www.vendor.example");
        }
        #endregion

        #region SET VOLUME
        /// <summary>
        /// Volume trackbar event handler for set volume
        /// </summary>
        private void trackBarVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The raw slider value goes to setVolume and is shown truncated as a percentage.
            // Changes made while not playing are neither applied nor shown on the label.
            float volume = (float)e.NewValue;

            if (ADSPEngine.Instance.IsPlaying)
            {
                ADSPEngine.Instance.setVolume(volume);
                lblVolume.Content = string.Format("{0}%", (int)volume);
            }
        }

        private void PlayButton_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void PlayButton_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            // Dragging over the button gives it the active brush, which makes PlayButton_Click
            // accept the next click.
            PlayButton.Background = playActiveBrush;
        }

        private void PlayButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
        #endregion

        private void ResetButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // This repeats the neutral reset from OpenFile. Save is disabled last for the same
            // reason: the slider handlers may have just turned it on.
            trackBarPitch.Value = 0;
            ADSPEngine.Instance.setPitch(0);
            lblPitch.Content = string.Format("Pitch: {0}(semitone)", 0);

            trackBarSpeed.Value = 8;
            ADSPEngine.Instance.setSpeed(1);
            lblSpeed.Content = string.Format("Speed: {0}%", 100);

            SaveFileMenuItem.IsEnabled = false;
            SaveButton.IsEnabled = false;
        }

        private void SaveButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // This behaves the same as SaveFileMenuItem_Click.
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            dlg.Filter = "Audio Files|*.mp3;*.m4a;*.wav;*.wma|MP3|*.mp3|Mpeg4 Audio|*.m4a|Wave Sound|*.wav|Windows Media Audio|*.wma";

            // Show save file dialog box
            if (dlg.ShowDialog() == true)
            {
                ADSPEngine.Instance.SaveFile(dlg.FileName);
            }
        }

        private void Window_Closed_1(object sender, EventArgs e)
        {
            this.Close();
        }

        private void Label_MouseDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the same address as the About menu.
            System.Diagnostics.Process.Start("http://www.vendor.example");
        }        
	}
}
