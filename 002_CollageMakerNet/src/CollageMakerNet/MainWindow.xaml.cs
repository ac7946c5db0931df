/*
 * Turns the window's controls into a CollageLib Settings object and passes it to Worker on a
 * background task, either for a preview JPEG or for a full collage that ends in an .szi file. Each
 * run first calls areSettingsOK, which runs CollectSettings and so refreshes the shared _settings
 * field that the later output-file checks read. Both start buttons stay disabled while a task runs
 * and are re-enabled when it ends or fails. Progress comes in through UpdateProgress on the worker
 * thread and is passed to the UI thread by the Dispatcher. The chosen input and output folders are
 * kept in user settings between sessions.
 */
using CollageLib.Collage.Model;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using WF = System.Windows.Forms;

namespace CollageMakerNet
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Only the folder dialogs set _inputDirectory and _outputDirectory; Settings objects are
        /// built from the text boxes, not from these fields.
        /// </summary>
        private string _inputDirectory;
        private string _outputDirectory;
        /// <summary>
        /// Holds the last percentage shown, so that UpdateProgress can ignore calls that repeat it.
        /// </summary>
        private int _progressLastPercent;
        /// <summary>
        /// CollectSettings replaces this on every call; the click handlers and areSettingsOK read
        /// it after validation.
        /// </summary>
        private Settings _settings;
        /// <summary>
        /// Restarted only for full collage runs; UpdateProgress and the end of a full run show its
        /// elapsed time.
        /// </summary>
        private Stopwatch _timer;
        public MainWindow()
        {

            InitializeComponent();

            // The text boxes start at the folders saved in the last session; both colour pickers
            // get a value here so that CollectSettings can read .Value from them.
            tbOutputFolder.Text = GigaCollageMaker.Properties.Settings.Default.OutputDirectory;
            tbImageFolder.Text = GigaCollageMaker.Properties.Settings.Default.InputDirectory;
            ClrPcker_Background.SelectedColor = Color.FromRgb(0, 0, 0);
            ClrPcker_Font.SelectedColor = Color.FromRgb(255, 255, 0);
            _timer = new Stopwatch();
            _progressLastPercent = 0;
        }

        private void bSelectImageFolder_Click(object sender, RoutedEventArgs e)
        {
            var fbd = new WF.FolderBrowserDialog
            {
                SelectedPath = GigaCollageMaker.Properties.Settings.Default.InputDirectory
            };
            // Cancel or an empty selection leaves both the shown folder and the saved setting
            // unchanged.
            if (fbd.ShowDialog() == WF.DialogResult.Cancel) return;
            if (fbd.SelectedPath.Length <= 0) return;
            _inputDirectory = fbd.SelectedPath;
            // Saving right away means the dialog opens here next time and the next start of the
            // program shows this folder.
            GigaCollageMaker.Properties.Settings.Default.InputDirectory = fbd.SelectedPath;
            GigaCollageMaker.Properties.Settings.Default.Save();
            tbImageFolder.Text = _inputDirectory;
        }

        private void bSelectOutputFolder_Click(object sender, RoutedEventArgs e)
        {
            var fbd = new WF.FolderBrowserDialog
            {
                SelectedPath = GigaCollageMaker.Properties.Settings.Default.OutputDirectory
            };
            if (fbd.ShowDialog() == WF.DialogResult.Cancel) return;
            if (fbd.SelectedPath.Length <= 0) return;
            _outputDirectory = fbd.SelectedPath;
            // Same flow as for the image folder: the choice is saved and shown only when the
            // dialog gives a non-empty path.
            GigaCollageMaker.Properties.Settings.Default.OutputDirectory = fbd.SelectedPath;
            GigaCollageMaker.Properties.Settings.Default.Save();
            tbOutputFolder.Text = _outputDirectory;
        }

        private async void bCreatePreview_Click(object sender, RoutedEventArgs e)
        {
            // areSettingsOK also refreshes _settings, and the path checks below build on it.
            if (!areSettingsOK())
                return;

            if (!CheckIfFileCanBeWritten(Path.Combine(_settings.OutputFolder, _settings.CollageFilename + ".jpeg")))
            {
                return;
            }

            // Unlike the full collage, an existing preview .jpeg is deleted without asking.
            if (File.Exists(Path.Combine(_settings.OutputFolder, _settings.CollageFilename + ".jpeg")))
            {
                File.Delete(Path.Combine(_settings.OutputFolder, _settings.CollageFilename + ".jpeg"));
            }

            pProgressBar.Value = 0;
            _inputDirectory = tbImageFolder.Text;
            // The lambda captures this local Settings object, and later CollectSettings calls
            // create new ones, so changes made in the window during the run do not reach the
            // worker.
            var settings = CollectSettings();
            // Both start buttons are disabled so that a second run cannot start while this one is
            // in progress.
            bCreateFullCollage.IsEnabled = false;
            bCreatePreview.IsEnabled = false;
            try
            {
                // Task.Run keeps the collage work off the UI thread; the await resumes on the UI
                // thread, so the code after it can touch controls.
                await Task.Run(() =>
                    {
                        Action<int> updateProgress = UpdateProgress;
                        var worker = new Worker();
                        worker.CreatePreview(settings, updateProgress);
                    }
                );
            }
            catch (Exception exc)
            {
                MessageBox.Show("There was an error: " + exc.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            bCreateFullCollage.IsEnabled = true;
            bCreatePreview.IsEnabled = true;
        }

        private async void bCreateFullCollage_Click(object sender, RoutedEventArgs e)
        {
            if (!areSettingsOK())
                return;

            // A locked .szi file stops the run before the overwrite prompt.
            if (!CheckIfFileCanBeWritten(Path.Combine(_settings.OutputFolder, _settings.CollageFilename + ".szi")))
            {
                return;
            }

            if (File.Exists(Path.Combine(_settings.OutputFolder, _settings.CollageFilename + ".szi")))
            {
                var result =
                    MessageBox.Show("Collage already exists. Do you want to overwrite file?", "Collage exists",
                        MessageBoxButton.YesNo);
                // A YesNo box returns only Yes or No, so these two cases cover every answer.
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // Overwriting removes the .szi file and, where a run left it behind, the
                        // temp/<collage name> folder under the output folder, recursively, so the
                        // new run starts from an empty working folder.
                        File.Delete(Path.Combine(_settings.OutputFolder, _settings.CollageFilename + ".szi"));
                        if (Directory.Exists(Path.Combine(_settings.OutputFolder, "temp", _settings.CollageFilename)))
                            Directory.Delete(Path.Combine(_settings.OutputFolder, "temp", _settings.CollageFilename), true);
                        break;
                    case MessageBoxResult.No:
                        return;
                }
            }

            pProgressBar.Value = 0;
            _inputDirectory = tbImageFolder.Text;
            var settings = CollectSettings();
            bCreateFullCollage.IsEnabled = false;
            bCreatePreview.IsEnabled = false;
            // Restart sets the stopwatch back to zero, so the time shown covers only this run.
            _timer.Restart();
            var finished = false;
            try
            {
                await Task.Run(() =>
                    {
                        Action<int> updateProgress = UpdateProgress;
                        var worker = new Worker();
                        worker.CreateCollage(settings, updateProgress);
                    }
                );
                // finished becomes true only when the await completes without an exception.
                finished = true;
            }
            catch (Exception exc)
            {
                // An exception thrown inside Task.Run surfaces here at the await; its message is
                // shown instead of the "finished" one, and the buttons are re-enabled below either
                // way.
                MessageBox.Show("There was an error: " + exc.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            _timer.Stop();
            var ts = _timer.Elapsed;
            // Shows the hours, minutes and seconds parts of the elapsed time; for example, 3725 s
            // shows as 01:02:05.
            labelTime.Content = $"{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}";
                bCreateFullCollage.IsEnabled = true;
            bCreatePreview.IsEnabled = true;
            if (finished)
                MessageBox.Show("The collage is finished!", "Collage done", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Opening with FileShare.None fails while another process has the file open, and any
        /// exception here counts as not writable. A file that does not exist counts as writable.
        /// </summary>
        private bool CheckIfFileCanBeWritten(string filename)
        {
            if (File.Exists(filename))
            {
                try
                {
                    var fileInfo = new FileInfo(filename);
                    using (var stream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        stream.Close();
                    }
                }
                catch (Exception)
                {
                    WF.MessageBox.Show("The output file " + filename + " cannot be written. Maybe it is opened by another application?");
                    return false;
                }
            }
            return true;
        }

        private void ClrPcker_Background_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
        }

        /// <summary>
        /// Setting Handled rejects the typed text if it has any character outside 0-9. The length
        /// test reads the box before this input is added, so the width box accepts up to 7
        /// characters.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9]+");
            bool result = regex.IsMatch(e.Text) || tbCollageWidth.Text.Length > 6;
            e.Handled = result;
        }
        /// <summary>
        /// Same rule for the border box, which accepts up to 4 digits.
        /// </summary>
        private void NumberValidationTextBox2(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9]+");
            bool result = regex.IsMatch(e.Text) || tbBorderSize.Text.Length > 3;
            e.Handled = result;
        }
        /// <summary>
        /// Same rule for the spacing box, which accepts up to 4 digits.
        /// </summary>
        private void NumberValidationTextBox4(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9]+");
            bool result = regex.IsMatch(e.Text) || tbImageSpacing.Text.Length > 3;
            e.Handled = result;
        }
        /// <summary>
        /// The name box accepts letters, digits, underscore and hyphen, up to 21 characters.
        /// </summary>
        private void NumberValidationTextBox3(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9a-zA-Z_-]+");
            bool result = regex.IsMatch(e.Text) || tbCollageName.Text.Length > 20;
            e.Handled = result;
        }

        /// <summary>
        /// Registered under the name MyFontFamily with a null default.
        /// </summary>
        public static readonly DependencyProperty MyFontFamilyProperty = DependencyProperty.Register(
            "MyFontFamily", typeof(FontFamily), typeof(MainWindow), new UIPropertyMetadata(null));

        /// <summary>
        /// Builds a new Settings object from every control on each call and stores it in _settings
        /// as a side effect, so the caller and the later file checks see the same values.
        /// </summary>
        private Settings CollectSettings()
        {
            string overlayImage = "";
            // -1 marks that no overlay is used; the transparency slider value is passed only
            // together with a chosen .png file, never with the placeholder text.
            int transparency = -1;
            // The EndsWith test is case-sensitive, so a path ending in .PNG gets no overlay. The
            // placeholder text ends in ")" and is skipped too.
            if (! string.IsNullOrWhiteSpace(tbOverlayImage.Text) && tbOverlayImage.Text.EndsWith(".png"))
            {
                overlayImage = tbOverlayImage.Text;
                // The cast truncates, so a slider at 42.7 passes 42 while its label shows 43%.
                transparency = (int)slTransparency.Value;
            }
            // Convert.ToInt32 and Convert.ToDecimal throw FormatException on an empty box, because
            // the input filters allow the text to be cleared; areSettingsOK turns it into a message.
            var settings = new CollageLib.Collage.Model.Settings
            {
                BorderInPx = Convert.ToInt32(tbBorderSize.Text),
                CollageFilename = tbCollageName.Text,
                ImageFolder = tbImageFolder.Text,
                OutputFolder = tbOutputFolder.Text,
                ImageResizing = Math.Round((decimal)slShrinkCollageFactor.Value,2),
                ImageSpacing = Convert.ToInt32(tbImageSpacing.Text),
                MaxWidth = Convert.ToInt32(tbCollageWidth.Text),
                MaxWidthType = ((ComboBoxItem)cbImages.SelectedItem).Tag.ToString(),
                WatermarkSetting = ((ComboBoxItem)cbWatermark.SelectedItem).Tag.ToString(),
                WatermarkText = tbWatermark.Text,
                WatermarkFont = cbWatermarkFont.SelectedItem.ToString(),
                WatermarkFontsize = Convert.ToDecimal(tbWatermarkFontsize.Text),
                WatermarkPosition = Convert.ToDecimal(tbWatermarkPlacement.Text),
                JpegQuality = Convert.ToInt32(slJepgQuality.Value),
                OverlayImageFilename =overlayImage,
                OverlayTransparency =transparency
            };

            // SelectedColor is nullable, and .Value throws if a picker has no colour. Each channel
            // is copied, alpha included, into the System.Drawing colour stored in the settings.
            var color = ClrPcker_Background.SelectedColor;
            var c = System.Drawing.Color.FromArgb(color.Value.A, color.Value.R, color.Value.G,
                color.Value.B);
            settings.BackgroundColor = c;

            color = ClrPcker_Font.SelectedColor;
            c = System.Drawing.Color.FromArgb(color.Value.A, color.Value.R, color.Value.G,
                color.Value.B);
            settings.FontColor = c;
            
            _settings = settings;
            return settings;
            
        }
        
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts a process for the link's absolute URI; Handled stops the Hyperlink's own
            // navigation.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
        private bool areSettingsOK()
        {
            // CollectSettings runs first so that _settings is current for the watermark check
            // below; a numeric box that is empty or not a number stops here with a message.
            try
            {
                var settings=CollectSettings();
            }
            catch (FormatException)
            {
                WF.MessageBox.Show("Every number field must hold a number!");
                return false;
            }
            // Trim means a name made only of spaces counts as missing.
            if (tbCollageName.Text.Trim() == "")
            {
                WF.MessageBox.Show("The Collage must have a name!");
                return false;
            }
            var sel = ((ComboBoxItem) cbImages.SelectedItem).Tag;
            // Convert.ToInt32 cannot fail here because CollectSettings has already parsed the same
            // box. The limits include their end points: 1000 pixels or 2 images pass, while 999
            // pixels or 1 image fail.
            if ((sel.ToString() == "pixels" && Convert.ToInt32(tbCollageWidth.Text) < 1000) || ((sel.ToString() == "images" && Convert.ToInt32(tbCollageWidth.Text) < 2)))
            {
                WF.MessageBox.Show("The Collage width must be > 1000 pixels or > 2 images!");
                return false;
            }

            // The folder check reads the text boxes, so a typed path is checked as well as one
            // picked in a dialog.
            if (CheckSelectedFolders() == false)
            {
                return false;
            }

            // Placement is checked only when the watermark tag is not notext. The range is
            // inclusive: 1 and 99 pass, 0.5 and 100 fail.
            if (_settings.WatermarkSetting != "notext")
            {
                if (_settings.WatermarkPosition < 1 || _settings.WatermarkPosition > 99)
                {
                    WF.MessageBox.Show("Watermark placement must be between 1 and 99%");
                    return false;
                }
            }

            return true;
        }

        private bool CheckSelectedFolders()
        {
            if (!Directory.Exists(tbOutputFolder.Text) || !Directory.Exists(tbImageFolder.Text))
            {
                WF.MessageBox.Show("One of the selected folders does not exist. Please correct!");
                return false;
            }

            return true;
        }


        /// <summary>
        /// Runs on the worker thread. A repeated percentage returns early, so the UI thread is
        /// called only when the value changes. Dispatcher.Invoke waits until the controls are
        /// updated before the worker goes on.
        /// </summary>
        private void UpdateProgress(int progress)
        {
            var ts = _timer.Elapsed;
            if (progress == _progressLastPercent)
                return;
            _progressLastPercent = progress;
            Dispatcher.Invoke(() =>
            {
                pProgressBar.Value = progress;
                lProgressPercentage.Content = (progress + "%");
                labelTime.Content = $"{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}";
            });
        }

        #region Events

        
        /// <summary>
        /// Any tag other than notext enables the font, colour and placement controls. Only the tag
        /// text also enables the free-text box, so other tags use the styling without editable
        /// text.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBoxItem) cbWatermark.SelectedItem).Tag.ToString() == "notext")
            {
                tbWatermarkFontsize.IsEnabled = false;
                cbWatermarkFont.IsEnabled = false;
                ClrPcker_Font.IsEnabled = false;
                tbWatermarkPlacement.IsEnabled = false;
            }
            else
            {
                tbWatermarkFontsize.IsEnabled = true;
                cbWatermarkFont.IsEnabled = true;
                ClrPcker_Font.IsEnabled = true;
                tbWatermarkPlacement.IsEnabled = true;
            }

            if (((ComboBoxItem)cbWatermark.SelectedItem).Tag.ToString() == "text")
            {
                tbWatermark.IsEnabled = true;
            }
            else
            {
                tbWatermark.IsEnabled = false;
            }
        }

        private void slShrinkCollageFactor_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var v =slShrinkCollageFactor.Value;
            // Rounds to two decimals, as CollectSettings does for ImageResizing; for example,
            // 1.237 shows as 1.24x.
            lResizingFactor.Content = (Math.Round((decimal)v,2) + "x");
        }

        private void slJpegQuality_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var v = slJepgQuality.Value;
            // Ceiling is used only for the label; CollectSettings rounds with Convert.ToInt32 to
            // the nearest value, ties to even, so 84.5 shows 85 but passes 84.
            lJpegQualityValue.Content = Math.Ceiling(v);            
        }

        private void slTransparency_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var v = slTransparency.Value;
            lTransparencyFactor.Content = Math.Ceiling(v) + "%";
        }


        private void bSelectImage_Click(object sender, RoutedEventArgs e)
        {
            // Create OpenFileDialog 
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension 
            dlg.DefaultExt = ".png";
            // The filter limits the choice to .png files, which matches the overlay check in
            // CollectSettings. The path is used only when ShowDialog returns true.
            dlg.Filter = "PNG Files (*.png)|*.png";


            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();


            // Get the selected file name and display in a TextBox 
            if (result == true)
            {
                string filename = dlg.FileName;
                tbOverlayImage.Text = filename;
            }
        }

        private void bRemoveImage_Click(object sender, RoutedEventArgs e)
        {
            // The placeholder does not end with .png, so CollectSettings treats it as no overlay
            // and passes transparency -1.
            tbOverlayImage.Text = "Choose image (.png only)";
        }
        #endregion
    }
}
