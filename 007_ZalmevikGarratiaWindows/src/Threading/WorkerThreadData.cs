/*
 * Holds one value of type T as a BinaryFormatter-serialized snapshot in a MemoryStream, so each
 * read deserializes a new copy and threads never share the stored object. Both get and set run
 * inside a using on the inherited WriteLock member.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Zalmevik.Garratia.Windows.Threading
{
   /// <summary>
   /// 
   /// Related classes:
   /// ReadLock
   /// WriteLock 
   /// WorkerThreadData{T}
   /// 
   /// </summary>
      public class WorkerThreadData<T>:WorkerThreadData where T: ISerializable
      {
         /// <summary>
         /// Null means no value is stored, and the getter then returns default(T).
         /// </summary>
         private MemoryStream      m_stream = null;
         public WorkerThreadData()
         {
         }
         public T Value
         {
            get
            {
               T data;
               // A write lock is taken even for reading because rewinding Position and
               // deserializing both move the shared stream's cursor.
               using (WriteLock)
               {
                  if ( m_stream == null )
                  {
                     data = default(T);
                  }else
                  {
                     BinaryFormatter formatter = new BinaryFormatter( );
                     m_stream.Position = 0;
                     data = (T)formatter.Deserialize( m_stream );
                  }
               }
               return  data;
            }
            set
            {
               using (WriteLock)
               {
                  // For a value-type T this is never true, so the value is always serialized.
                  if ( value == null )
                  {
                     m_stream = null;
                  }
                  else
                  {
                     m_stream = new MemoryStream( );
                     BinaryFormatter formatter = new BinaryFormatter( );
                     formatter.Serialize( m_stream, value );
                  }
               }
            }
         }
         public static implicit operator T( WorkerThreadData<T> data)
         {
            return data.Value;
         }
      }

}
