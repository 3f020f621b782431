using System;
using System.Collections.Generic;
using System.IO;

namespace ContentBuilder
{
    /// <summary>
    /// One .xnb file in MonoGame's layout for DesktopGL, uncompressed: the type readers it names,
    /// the primary object, then the shared resources.
    /// </summary>
    class Xnb
    {
        public readonly BinaryWriter W = new BinaryWriter(new MemoryStream());
        private readonly List<string> readers = new List<string>();
        private readonly List<Action> sharedResources = new List<Action>();

        /// <summary>
        /// Names a reader in the file's list without writing anything, for readers that others
        /// look up by type.
        /// </summary>
        public int Reader(string name)
        {
            if (!name.Contains(","))
                name += ", Microsoft.Xna.Framework.Graphics";
            int index = readers.IndexOf(name);
            if (index < 0)
            {
                readers.Add(name);
                index = readers.Count - 1;
            }
            return index;
        }

        /// <summary>
        /// Starts an object: the 1-based index of its reader.
        /// </summary>
        public void Object(string reader)
        {
            W.Write7BitEncodedInt(Reader(reader) + 1);
        }

        public void Null()
        {
            W.Write7BitEncodedInt(0);
        }

        /// <summary>
        /// Writes a reference to a shared resource and queues the resource itself for the end.
        /// </summary>
        public void Shared(Action write)
        {
            sharedResources.Add(write);
            W.Write7BitEncodedInt(sharedResources.Count);
        }

        public void Save(string path)
        {
            foreach (Action write in sharedResources)
                write();
            MemoryStream content = new MemoryStream();
            BinaryWriter header = new BinaryWriter(content);
            header.Write7BitEncodedInt(readers.Count);
            foreach (string reader in readers)
            {
                header.Write(reader);
                header.Write(0);
            }
            header.Write7BitEncodedInt(sharedResources.Count);
            header.Write(((MemoryStream)W.BaseStream).ToArray());

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (BinaryWriter file = new BinaryWriter(File.Create(path)))
            {
                file.Write(new byte[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', 5, 0 });
                file.Write((int)(10 + content.Length));
                file.Write(content.ToArray());
            }
        }
    }
}
