/*
 * Keeps transfer items and paths in a file under the user's application-data folder. Save
 * overwrites that file with this whole instance. Load deserializes a separate instance and copies
 * its two collections into this one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;


namespace TalraRex.Domain
{
    [Serializable()]
    class Configuration
    {
        public ObservableCollection<TransferItem> TransferItems = new ObservableCollection<TransferItem>();
        public List<string> Paths = new List<string>();
        private string filename = "";
        public Configuration()
        {
             filename = string.Format("{0}\\{1}",Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),"configuration.ldm");
        }

        public string Version { get { return "1,01"; } }

        public void Load()
        {
            // A missing or empty file leaves the collections as they were built.
            if (!File.Exists(filename))
                return;
            var old = new Configuration();

            Serializer.Serializer newSerializer = new Serializer.Serializer();
            old = (Configuration) (newSerializer.DeSerializeObject(filename, old));
            if (old == null)
                return;

            // These assignments replace the collection references, so code still holding the
            // previous instances keeps seeing the old contents.
            TransferItems = old.TransferItems;
            Paths = old.Paths;
        }

        public void Save()
        {
            Serializer.Serializer newSerializer = new Serializer.Serializer();
            newSerializer.SerializeObjectOnNewSingleObject(filename, this);
            
        }
    }
}
