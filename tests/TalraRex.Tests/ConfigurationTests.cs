using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using TalraRex.Domain;
using Xunit;

namespace TalraRex.Tests
{
    // Saving on closing and loading on start, as MainWindow_Closing and Window_Loaded do it.
    public class ConfigurationTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ConfigurationTests()
        {
            // Under Mono the application-data folder is XDG_CONFIG_HOME.
            Directory.CreateDirectory(Path.Combine(root, "appdata"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "appdata"));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        // A handler on an object that is not serializable, as WPF's bindings add.
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        [Fact]
        public void SavedQueueAndDestinationsAreLoadedBack()
        {
            var items = new ObservableCollection<TransferItem>
            {
                new TransferItem("/from/a.txt") { NewPath = "/to/one" },
                new TransferItem("/from/b") { NewPath = "/to/two", Status = "Finished", ItemState = TransferItem.State.Finished },
            };
            foreach (TransferItem item in items)
                item.PropertyChanged += OnPropertyChanged;
            var config = new Configuration();
            config.TransferItems = items;
            config.Paths.Add("/to/one");
            config.Paths.Add("/to/two");
            config.Save();

            var loaded = new Configuration();
            loaded.Load();

            Assert.Equal(new[] { "/from/a.txt", "/from/b" }, loaded.TransferItems.Select(t => t.OldPath));
            Assert.Equal(new[] { "/to/one", "/to/two" }, loaded.TransferItems.Select(t => t.NewPath));
            Assert.Equal(new[] { "", "Finished" }, loaded.TransferItems.Select(t => t.Status));
            Assert.Equal(new[] { TransferItem.State.Waiting, TransferItem.State.Finished }, loaded.TransferItems.Select(t => t.ItemState).ToArray());
            Assert.Equal(new[] { "/to/one", "/to/two" }, loaded.Paths);
        }

        [Fact]
        public void LoadWithoutFileOrFromAnEmptyFileKeepsTheDefaults()
        {
            var config = new Configuration();
            config.Paths.Add("/kept");

            config.Load();
            Assert.Equal(new[] { "/kept" }, config.Paths);

            File.WriteAllBytes(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\configuration.ldm", new byte[0]);
            config.Load();
            Assert.Equal(new[] { "/kept" }, config.Paths);
            Assert.Empty(config.TransferItems);
        }

        [Fact]
        public void SerializeObjectAppendsWhileTheSingleObjectReplaces()
        {
            var serializer = new Serializer.Serializer();
            string file = Path.Combine(root, "objects");

            serializer.SerializeObject(file, "first");
            serializer.SerializeObject(file, "second");
            using (Stream stream = File.OpenRead(file))
            {
                var formatter = new BinaryFormatter();
                Assert.Equal("first", formatter.Deserialize(stream));
                Assert.Equal("second", formatter.Deserialize(stream));
            }
            Assert.Equal("first", serializer.DeSerializeObject(file, null));

            serializer.SerializeObjectOnNewSingleObject(file, "third");
            Assert.Equal("third", serializer.DeSerializeObject(file, null));
        }
    }
}
