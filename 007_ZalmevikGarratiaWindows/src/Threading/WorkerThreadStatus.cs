/*
 * Thread-shared status and listener bookkeeping built on the lock members inherited from
 * WorkerThreadData. WorkerThreadStatus keeps a status code and the last exception, stored as a
 * serialized snapshot so each read yields a separate copy. WorkerThreadListeners keeps a list of
 * control/callback pairs. FireStatusCallback posts a status code to each control's thread while
 * holding a read lock, so Add and Remove wait until posting ends. Lock timeouts surface as
 * ApplicationException and are only logged, which leaves the list unchanged.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
 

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
   public class WorkerThreadStatus:WorkerThreadData
   {
      /// <summary>
      /// Stays null until LastError is first set, and the getter returns null until then.
      /// </summary>
      protected MemoryStream/*<Exception>*/      m_lastErrorStream;
      protected WorkerThreadStatusCode m_code;
      public WorkerThreadStatusCode Code {
         get {
            WorkerThreadStatusCode code;
            using (ReadLock) {
               code = m_code;
            }
            return  code;
         }
         set {
            using (WriteLock) {
               m_code = value;
            }
         }
      }
      public Exception LastError {
         get
         {
            Exception error = null;
            // A write lock is needed here because reading rewinds and advances the shared stream.
            using (WriteLock)
            {
               if ( m_lastErrorStream != null )
               {
                  BinaryFormatter formatter = new BinaryFormatter( );
                  m_lastErrorStream.Position = 0;
                  error = (Exception)formatter.Deserialize( m_lastErrorStream );
               }
            }
            return error;
         }
         set
         {
            using (WriteLock)
            {
               // Each set replaces the stream, so only the most recent exception is kept.
               m_lastErrorStream = new MemoryStream();
               BinaryFormatter formatter = new BinaryFormatter( );
               formatter.Serialize( m_lastErrorStream, value );
            }
         }
      }

      public WorkerThreadStatus()
      {
      }
   }

   public class WorkerThreadListeners : WorkerThreadData
   {
      protected class WorkerThreadListener
      {
         protected System.Windows.Forms.Control m_control;
         protected StatusCallback   m_statusDelegate;
   
         public System.Windows.Forms.Control Control
         {
            get{ return m_control; } 
         }

         public StatusCallback StatusDelegate
         {
            get{ return m_statusDelegate; } 
         }

         public WorkerThreadListener(System.Windows.Forms.Control control, StatusCallback statusDelegate)
         {
            m_control = control;
            m_statusDelegate = statusDelegate;
         }

         /// <summary>
         /// Two entries match when their Controls are equal and either delegate is null or both
         /// delegates are equal. For example, (form, null) equals (form, cb), which lets Remove
         /// with a null callback drop every entry for that control.
         /// </summary>
         public override bool Equals(Object other)
         {
            bool retval = false;

            if(Control.Equals(((WorkerThreadListener)other).Control))
            {
               if(StatusDelegate != null && 
                  ((WorkerThreadListener)other).StatusDelegate != null)
               {
                  if(((WorkerThreadListener)other).StatusDelegate == StatusDelegate)
                     retval = true;
               }
               else
               {
                  retval = true;
               }
            }
            return retval;
         }

         /// <summary>
         /// ArrayList.IndexOf in Remove relies only on Equals, not on this hash.
         /// </summary>
         public override int GetHashCode()
         {
            return base.GetHashCode();
         }
      }
      /// <summary>
      /// Duplicates are not checked, so adding the same pair twice stores two entries.
      /// </summary>
      public void Add(System.Windows.Forms.Control control, StatusCallback statusDelegate)
      {
         try{
            using (WriteLock)
               m_listeners.Add(new WorkerThreadListener(control, statusDelegate));
            }
         catch(ApplicationException e)
         {
            Log.Verbose("Listener.Add: We guess we failed to obtain write lock", e);
         }
      }
      public void Remove(System.Windows.Forms.Control control, StatusCallback statusDelegate)
      {
         try
         {
            using (WriteLock)
            {
               WorkerThreadListener listener = new WorkerThreadListener(control, statusDelegate);
               int pos=0;
               // IndexOf is repeated until it returns -1, so every matching entry, duplicates
               // included, is removed.
               do{
                  pos = m_listeners.IndexOf(listener);
                  if(pos!=-1)
                     m_listeners.RemoveAt(pos);
               }while(pos!=-1);
            }
         }
         catch(ApplicationException e)
         {
            Log.Verbose(
               "Listener.Remove: We guess we failed to obtain write lock",e);
         }
      }
      public void FireStatusCallback(WorkerThreadStatusCode status)
      {
         try
         {
            using (ReadLock)
            {
               foreach (WorkerThreadListener listener in m_listeners)
               {
                  // Entries with a null control or a null delegate are skipped.
                  if (listener.Control != null && listener.StatusDelegate != null)
                  {
                     try
                     {
                        // BeginInvoke queues the delegate on the control's thread and returns
                        // without waiting for it to run.
                        listener.Control.BeginInvoke(
                           listener.StatusDelegate,new Object[]{ status });

                     Log.Trace("StatusCallback event \"{0}\" is posted to control", status);
                     }
                     catch(InvalidOperationException e)
                     {
                        // An InvalidOperationException, for example when the control's window
                        // handle is unavailable, is logged, and the loop moves on to the next
                        // listener.
                        Log.Verbose(
                           "Listener.FireStatusCallback: Control {0} is closed : {1}",
                           listener.Control, e);
                     }
                  }
               }
            }
         }
         catch(ApplicationException e)
         {
            Log.Verbose(
               "Listener.FireStatusCallback: We guess we failed to obtain read lock", e);
         }
      }
      /// <summary>
      /// Holds WorkerThreadListener entries and is read or changed only inside the inherited locks.
      /// </summary>
      protected ArrayList m_listeners = new ArrayList();
   }
}
