/*
 * Disposable scopes over a ReaderWriterLock: the constructor acquires reader or writer access and
 * Dispose releases it, so a using block holds the lock for exactly its body.
 */
using System;
using System.Threading; 

namespace Zalmevik.Garratia.Windows.Threading
{
   public class ReadLock:IDisposable
   {
      protected ReaderWriterLock m_rwl;

      public ReadLock(ReaderWriterLock rwl, int timeout)
      {
         m_rwl=rwl;
         // Throws ApplicationException if the timeout in milliseconds expires, so no object exists
         // and nothing needs releasing.
         m_rwl.AcquireReaderLock(timeout);
      }
      ~ReadLock()
      {
      }
      public void Dispose()
      {
         m_rwl.ReleaseReaderLock();
         GC.SuppressFinalize( this );
      }
   }
   public class WriteLock:IDisposable
   {  
      protected ReaderWriterLock m_rwl;
      public WriteLock(ReaderWriterLock rwl, int timeout)
      {
         m_rwl=rwl;
         m_rwl.AcquireWriterLock(timeout);
      }
      ~WriteLock()
      {
      }
      public void Dispose()
      {
         m_rwl.ReleaseWriterLock();
         GC.SuppressFinalize( this );
      }
   }

}
