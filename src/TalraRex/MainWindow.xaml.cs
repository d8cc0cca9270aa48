/*
 * Keeps a queue of transfer items in an observable collection bound to the list, filled from a
 * Configuration when the window loads and written back with the destination paths when it closes.
 * Start hands the first Waiting item to the MoveEngine and subscribes engine_Done. Each Done
 * callback is marshalled to the UI thread and picks the next Waiting item, until none remain; then
 * it unsubscribes and resets the buttons. The enabled state of Cancel doubles as the "run in
 * progress" flag that Clear and the drop handler read. A background thread compares a remote
 * version number with the configured one and may offer a download on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Diagnostics;
using TalraRex.Domain;
using System.Collections.ObjectModel;
using System.Threading;
using System.Net;


namespace TalraRex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// List position is run order: Start and engine_Done both scan from the front and take the
        /// first Waiting item, so the move buttons below change which item runs next.
        /// </summary>
        ObservableCollection<TransferItem> ocList = new ObservableCollection<TransferItem>();
        MoveEngine engine = new MoveEngine();
        private Configuration config;

        /// <summary>
        /// Wraps lambdas passed to Dispatcher.BeginInvoke, so work raised off the UI thread touches
        /// controls and ocList only on the UI thread.
        /// </summary>
        public delegate void UseMainThread();

        public MainWindow()
        {

            InitializeComponent();

        }

        /// <summary>
        /// Every action button starts disabled; Start and Delete come back only if at least one
        /// saved item was loaded. Closing is hooked only after config exists, so MainWindow_Closing
        /// never saves a null configuration.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TransferList.DataContext = ocList;
            Speed.DataContext = engine;
            Time.DataContext = engine;
            Pause.IsEnabled = false;
            Cancel.IsEnabled = false;
            Delete.IsEnabled = false;
            Skip.IsEnabled = false;
            Start.IsEnabled = false;
            config = new Configuration();
            config.Load();

            foreach (string path in config.Paths)
            {
                Destination.Items.Add(path);
            }

            foreach (TransferItem t in config.TransferItems)
            {
                ocList.Add(t);
            }

            if (ocList.Count > 0)
            {
                Start.IsEnabled = true;
                Delete.IsEnabled = true;
            }

            this.Closing += new CancelEventHandler(MainWindow_Closing);

            // Start thread that checks for new version.
            Thread version = new Thread(new ThreadStart(CheckForNewVersion));
            // A background thread does not keep the process alive if the window closes while the
            // request is still pending.
            version.IsBackground = true;
            version.Name = "CheckForNewVersion";
            version.Start();
        }

        /// <summary>
        /// Runs on the worker thread. Only the first line of the response is read, and both it and
        /// config.Version are compared as doubles, so remote "2.1" against local "2.0" shows the
        /// prompt. If either does not parse, the method returns quietly, and the empty catch also
        /// swallows network errors.
        /// </summary>
        private void CheckForNewVersion()
        {
            try
            {
                WebClient webClient = new WebClient();
                using (Stream stream = webClient.OpenRead("http://updates.example/TalraRex/Application/version.txt"))
                using (StreamReader reader = new StreamReader(stream))
                {
                    string version = reader.ReadLine();
                    double newVersion, oldVersion;

                    // Try to parse double.
                    if (!double.TryParse(version, out newVersion))
                        return;

                    // Try to parse old version.
                    if (!double.TryParse(config.Version, out oldVersion))
                        return;

                    // Do things if new version is available.
                    if (newVersion > oldVersion)
                    {
                        // Do this on the main thread (GUI is frozen if MessageBox is on the second thread).
                        UseMainThread UMT = new UseMainThread(() =>
                        {
                            System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("A new version is available! Want to download it?", "New Version", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Information);

                            if (result == System.Windows.Forms.DialogResult.Yes)
                            {
                                // Go to the website, so user can download the new version.
                                Process.Start("http://updates.example/TalraRex/Application/downloadapp.php");

                                // Closing the window raises Closing, so the queue and paths are
                                // saved before the user leaves for the download page.
                                this.Close();
                            }
                        });

                        // Execute the thread on main thread.
                        this.Dispatcher.BeginInvoke(UMT);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The live collection itself becomes the saved item list. Paths are rebuilt from the
        /// Destination box, so folders added through SearchFolders_Click persist.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            config.TransferItems = ocList;
            config.Paths.Clear();

            foreach (var item in Destination.Items)
            {
                config.Paths.Add(item.ToString());
            }

            config.Save();
        }

        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            if (TransferList.SelectedIndex <= 0)
                return;

            int index = TransferList.SelectedIndex;

            // Trace for index 3: the item is inserted at 2, which pushes the original to 4, and
            // index + 1 removes that old entry.
            ocList.Insert(index - 1, ocList[index]);
            ocList.RemoveAt(index + 1);
            TransferList.SelectedIndex = index - 1;
        }

        private void MoveDown_Click(object sender, RoutedEventArgs e)
        {
            if (TransferList.SelectedIndex < 0 || TransferList.SelectedIndex == TransferList.Items.Count - 1)
                return;

            int index = TransferList.SelectedIndex;

            // Trace for index 1: inserting at 3 places a copy after the next item, and removing
            // index 1 shifts it down to 2, which is index + 1.
            ocList.Insert(index + 2, ocList[index]);
            ocList.RemoveAt(index);
            TransferList.SelectedIndex = index + 1;
        }

        private void ToTop_Click(object sender, RoutedEventArgs e)
        {
            if (TransferList.SelectedIndex <= 0)
                return;

            int index = TransferList.SelectedIndex;

            // Inserting at 0 shifts the original entry to index + 1, which is the entry removed
            // next.
            ocList.Insert(0, ocList[index]);
            ocList.RemoveAt(index + 1);
            TransferList.SelectedIndex = 0;
        }

        private void ToButtom_Click(object sender, RoutedEventArgs e)
        {
            if (TransferList.SelectedIndex < 0 || TransferList.SelectedIndex == TransferList.Items.Count - 1)
                return;

            int index = TransferList.SelectedIndex;

            // Inserting at Count appends the item. After RemoveAt the count is back to its old
            // value, so Count - 1 selects the moved item.
            ocList.Insert(TransferList.Items.Count, ocList[index]);
            ocList.RemoveAt(index);
            TransferList.SelectedIndex = TransferList.Items.Count - 1;

        }

        /// <summary>
        /// Skipped items become Waiting again, so each new run retries them. Done is subscribed
        /// before the search, and removed again if nothing is Waiting.
        /// </summary>
        private void Start_Click(object sender, RoutedEventArgs e)
        {
            if (ocList.Count <= 0)
                return;

            // Set skipped items to waiting.
            foreach (TransferItem t in ocList)
            {
                if (t.ItemState == TransferItem.State.Skipped)
                {
                    t.ItemState = TransferItem.State.Waiting;
                }
            }

            engine.Done += new MoveEngine.NoParameters(engine_Done);
            Start.IsEnabled = false;

            bool found = false;
            foreach (TransferItem t in ocList)
            {
                if (t.ItemState == TransferItem.State.Waiting)
                {
                    engine.TransferItem = t;
                    found = true;
                    break;
                }
            }

            if (found)
            {
                Skip.IsEnabled = true;
                Pause.IsEnabled = true;
                Cancel.IsEnabled = true;
                engine.KeepTransfering = true;
                engine.Start();
            }
            else
            {
                // A new delegate instance still removes the earlier one, because delegates compare
                // equal by target and method.
                engine.Done -= new MoveEngine.NoParameters(engine_Done);
                Start.IsEnabled = true;
                Pause.IsEnabled = false;
                Cancel.IsEnabled = false;
                Delete.IsEnabled = false;
                Skip.IsEnabled = false;
            }
        }

        private void Skip_Click(object sender, RoutedEventArgs e)
        {
            engine.Skip();
            // The Pause label is reset so that the next click on that button calls Pause rather
            // than Resume.
            PauseText.Text = "Pause";
        }

        private void Pause_Click(object sender, RoutedEventArgs e)
        {
            // The pause state lives only in the button text. It is lowercased before comparing, so
            // "Pause" matches.
            if (PauseText.Text.ToLower().Equals("pause"))
            {
                PauseText.Text = "Resume";
                engine.Pause();
            }
            else
            {
                PauseText.Text = "Pause";
                engine.Resume();
            }

        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Done is unsubscribed before Stop, so any Done raised while stopping cannot start the
            // next item.
            engine.Done -= new MoveEngine.NoParameters(engine_Done);
            engine.Stop();
            Start.IsEnabled = true;
            Pause.IsEnabled = false;
            Cancel.IsEnabled = false;
            Skip.IsEnabled = false;
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (TransferList.SelectedIndex < 0)
                return;

            // Cannot remove item witch is copying
            if (ocList[TransferList.SelectedIndex].ItemState == TransferItem.State.Copying)
                return;


            ocList.RemoveAt(TransferList.SelectedIndex);
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // Cannot clear the list while a run is going; Cancel it first.
            if (Cancel.IsEnabled)
                return;

            // The list is empty afterwards, so Start and Delete are disabled along with the run
            // controls.
            ocList.Clear();
            Start.IsEnabled = false;
            Pause.IsEnabled = false;
            Cancel.IsEnabled = false;
            Skip.IsEnabled = false;
            Delete.IsEnabled = false;
        }

        /// <summary>
        /// Unlike Start, this scan does not reset Skipped items, so items skipped during a run stay
        /// skipped until the next Start.
        /// </summary>
        void engine_Done()
        {
            UseMainThread UMT = new UseMainThread(() =>
            {
                bool found = false;
                foreach (TransferItem t in ocList)
                {
                    if (t.ItemState == TransferItem.State.Waiting)
                    {
                        engine.TransferItem = t;
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    engine.KeepTransfering = true;
                    // KeepTransfering is set again before each item, as in Start_Click.
                    engine.Start();
                }
                else
                {
                    engine.Done -= new MoveEngine.NoParameters(engine_Done);
                    Start.IsEnabled = true;
                    Pause.IsEnabled = false;
                    Cancel.IsEnabled = false;
                    Delete.IsEnabled = false;
                    Skip.IsEnabled = false;
                }
            });

            this.Dispatcher.BeginInvoke(UMT);
        }

        private void TransferList_Drop(object sender, DragEventArgs e)
        {
            // Only file drops are accepted. Each path is appended as a new TransferItem, so it
            // queues behind the items already listed.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
            {
                Delete.IsEnabled = true;
                // Cancel is enabled only while a run is going; Start stays off until it ends.
                Start.IsEnabled = !Cancel.IsEnabled;
                e.Effects = DragDropEffects.All;
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, false);

                foreach (string file in files)
                {
                    ocList.Add(new TransferItem(file));
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void TransferList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (TransferList.SelectedIndex == -1)
                return;

            // With several items selected, the DataContext keeps its last single item, and
            // Destination_SelectionChanged writes NewPath to each selected item instead.
            if (TransferList.SelectedItems.Count == 1)
            {
                Destination.DataContext = ocList[TransferList.SelectedIndex];
            }
        }

        private void SearchFolders_Click(object sender, RoutedEventArgs e)
        {
            if (TransferList.SelectedIndex == -1)
                return;

            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowNewFolderButton = true;
            dialog.Description = "New Directory";
            dialog.RootFolder = Environment.SpecialFolder.MyComputer;
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // With several items selected, every one of them gets the folder. The folder is
                // added to Destination without a duplicate check, so picking it twice lists it
                // twice, and that list is saved on close.
                if (TransferList.SelectedItems.Count > 1)
                {
                    foreach (TransferItem item in TransferList.SelectedItems)
                    {
                        item.NewPath = dialog.SelectedPath;
                    }
                }
                else
                {
                    this.ocList[TransferList.SelectedIndex].NewPath = dialog.SelectedPath;
                }

                this.Destination.Items.Add(dialog.SelectedPath);
            }
        }

        private void ResetItem_Click(object sender, RoutedEventArgs e)
        {
            if (ocList.Count == 0 || TransferList.SelectedIndex == -1)
                return;

            // Marking the item Waiting with an empty status lets the next Start or engine_Done
            // scan pick it up again.
            ocList[TransferList.SelectedIndex].ItemState = TransferItem.State.Waiting;
            ocList[TransferList.SelectedIndex].Status = "";
        }

        private void Destination_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Only the multi-selection case is handled here; a single item is reached through the
            // DataContext set in TransferList_SelectionChanged.
            if (TransferList.SelectedItems.Count > 1)
            {
                foreach (TransferItem item in TransferList.SelectedItems)
                {
                    item.NewPath = Destination.SelectedValue.ToString();
                }
            }
        }

        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ShowDialog keeps the About window modal until it is closed.
            About.About frm = new TalraRex.About.About();
            frm.ShowDialog();
        }
    }
}
