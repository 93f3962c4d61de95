/*
 * One saved game: its id (the file name without extension; null for data that came from no file)
 * and its data, the table of every saved part of the session.
 */
using System.Collections;

namespace Game.Services.Filesystem
{
    public class SaveFile
    {
        public readonly string id;
        public readonly Hashtable data;

        public SaveFile(string id, Hashtable data)
        {
            this.id = id;
            this.data = data;
        }
    }
}
