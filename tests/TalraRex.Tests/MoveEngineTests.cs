using System;
using System.IO;
using System.Threading;
using TalraRex.Domain;
using Xunit;

namespace TalraRex.Tests
{
    // Drives the engine as MainWindow does: TransferItem, KeepTransfering, Start, then wait for Done.
    public class MoveEngineTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string source;
        private readonly string destination;
        private readonly MoveEngine engine = new MoveEngine();
        private readonly AutoResetEvent done = new AutoResetEvent(false);

        public MoveEngineTests()
        {
            source = Directory.CreateDirectory(Path.Combine(root, "source")).FullName;
            destination = Directory.CreateDirectory(Path.Combine(root, "destination")).FullName;
            engine.Done += () => done.Set();
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private TransferItem Start(string path, string newPath)
        {
            var item = new TransferItem(path) { NewPath = newPath };
            engine.TransferItem = item;
            engine.KeepTransfering = true;
            engine.Start();
            return item;
        }

        private static byte[] Write(string path, int size)
        {
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return bytes;
        }

        [Fact]
        public void MovesAFileAndAFolderWithAllItHolds()
        {
            byte[] file = Write(Path.Combine(source, "big.bin"), 3 * 1024 * 1024 + 5);
            Directory.CreateDirectory(Path.Combine(source, "folder", "sub"));
            byte[] inner = Write(Path.Combine(source, "folder", "sub", "inner.txt"), 10);

            TransferItem first = Start(Path.Combine(source, "big.bin"), destination);
            Assert.True(done.WaitOne(10000));
            TransferItem second = Start(Path.Combine(source, "folder"), destination);
            Assert.True(done.WaitOne(10000));

            Assert.Equal(TransferItem.State.Finished, first.ItemState);
            Assert.Equal(TransferItem.State.Finished, second.ItemState);
            Assert.Equal("Finished", second.Status);
            Assert.Equal(file, File.ReadAllBytes(Path.Combine(destination, "big.bin")));
            Assert.Equal(inner, File.ReadAllBytes(Path.Combine(destination, "folder", "sub", "inner.txt")));
            Assert.Empty(Directory.GetFileSystemEntries(source));
            Assert.EndsWith("/s", engine.Speed);
            Assert.Equal("00:00:00", engine.Time);
        }

        [Fact]
        public void StopPutsTheItemBackAndKeepsThePauseUntilResume()
        {
            string path = Path.Combine(source, "a.txt");
            Write(path, 10);
            engine.Pause();

            TransferItem item = Start(path, destination);
            Assert.False(done.WaitOne(300));
            Assert.Equal(TransferItem.State.Copying, item.ItemState);
            engine.Stop();
            Assert.True(done.WaitOne(10000));
            Assert.Equal(TransferItem.State.Waiting, item.ItemState);
            Assert.Equal("", item.Status);
            Assert.True(File.Exists(path));
            Assert.Empty(Directory.GetFileSystemEntries(destination));

            item = Start(path, destination);
            Assert.False(done.WaitOne(300));
            engine.Resume();
            Assert.True(done.WaitOne(10000));
            Assert.Equal(TransferItem.State.Finished, item.ItemState);
        }

        [Fact]
        public void SkipKeepsTheSourceAndEndsThePause()
        {
            string path = Path.Combine(source, "a.txt");
            Write(path, 10);
            engine.Pause();

            TransferItem item = Start(path, destination);
            engine.Skip();
            Assert.True(done.WaitOne(10000));
            Assert.Equal(TransferItem.State.Skipped, item.ItemState);
            Assert.True(File.Exists(path));
            Assert.Empty(Directory.GetFileSystemEntries(destination));

            item = Start(path, destination);
            Assert.True(done.WaitOne(10000));
            Assert.Equal(TransferItem.State.Finished, item.ItemState);
        }

        [Fact]
        public void AnItemThatCannotBeMovedIsSkippedWithTheReason()
        {
            string path = Path.Combine(source, "a.txt");
            Write(path, 10);
            byte[] there = Write(Path.Combine(destination, "a.txt"), 20);

            TransferItem existing = Start(path, destination);
            Assert.True(done.WaitOne(10000));
            TransferItem missing = Start(path, Path.Combine(root, "missing"));
            Assert.True(done.WaitOne(10000));
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            TransferItem intoItself = Start(source, Path.Combine(source, "sub"));
            Assert.True(done.WaitOne(10000));

            Assert.Equal(TransferItem.State.Skipped, existing.ItemState);
            Assert.Contains("already exists", existing.Status);
            Assert.Equal(there, File.ReadAllBytes(Path.Combine(destination, "a.txt")));
            Assert.Equal(TransferItem.State.Skipped, missing.ItemState);
            Assert.Contains("not found", missing.Status);
            Assert.Equal(TransferItem.State.Skipped, intoItself.ItemState);
            Assert.Contains("inside the source", intoItself.Status);
            Assert.True(File.Exists(path));
        }
    }
}
