// Stand-in for the platform's database: one in-memory store of the platform's records, which
// every query, process, transaction and helper of the stand-in reads and writes. When the
// appSetting StandInStoreFile names a file, XiapStateManager.Init() loads it and each committed
// change writes it back. Each area of the platform adds its own records in a partial class file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;

namespace Xiap.StandIn
{
    [DataContract(Namespace = "")]
    public partial class Store
    {
        private static Store current = new Store();

        public static Store Current => current;

        /// <summary>The file committed changes are written to; null keeps the store in memory.</summary>
        public static string FileName { get; private set; }

        [DataMember] private long lastId;

        /// <summary>The next ID of any record, unique across the store.</summary>
        public long NextId() => Interlocked.Increment(ref lastId);

        /// <summary>Starts an empty store (kept in memory only).</summary>
        public static void Reset()
        {
            current = new Store();
            FileName = null;
        }

        /// <summary>Loads the store from the file (when it exists) and writes changes back to it.</summary>
        public static void Load(string fileName)
        {
            FileName = fileName;
            if (!File.Exists(fileName))
            {
                current = new Store();
                return;
            }

            using (var reader = XmlReader.Create(fileName))
            {
                current = (Store)Serializer().ReadObject(reader);
            }
        }

        /// <summary>Writes the store to its file, if it has one.</summary>
        public static void Commit()
        {
            if (FileName == null)
            {
                return;
            }

            lock (current)
            {
                string temporary = FileName + ".tmp";
                using (var writer = XmlWriter.Create(temporary, new XmlWriterSettings { Indent = true }))
                {
                    Serializer().WriteObject(writer, current);
                }

                File.Copy(temporary, FileName, true);
                File.Delete(temporary);
            }
        }

        private static DataContractSerializer Serializer()
        {
            return new DataContractSerializer(typeof(Store));
        }

        /// <summary>The list behind a record set, made on first use (the serializer runs no constructor).</summary>
        protected static List<T> Records<T>(ref List<T> records)
        {
            return records ?? (records = new List<T>());
        }
    }
}
