// Stand-in for the platform's database: a whole copy of the store, put back when an ambient
// transaction that wrote to it rolls back.
using System.IO;
using System.Reflection;

namespace Xiap.StandIn
{
    public partial class Store
    {
        /// <summary>A deep copy of the store's records.</summary>
        internal Store Copy()
        {
            using (var stream = new MemoryStream())
            {
                Serializer().WriteObject(stream, this);
                stream.Position = 0;
                return (Store)Serializer().ReadObject(stream);
            }
        }

        /// <summary>Replaces every record of this store by those of the copy.</summary>
        internal void RestoreFrom(Store copy)
        {
            lock (this)
            {
                foreach (FieldInfo field in typeof(Store).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    field.SetValue(this, field.GetValue(copy));
                }
            }
        }
    }
}
