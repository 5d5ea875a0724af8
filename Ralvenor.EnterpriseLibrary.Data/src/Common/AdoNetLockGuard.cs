using System;
using System.Threading;

namespace Ralvenor.EnterpriseLibrary.Data.Common {
  /// <summary>
  /// Holds the monitor on the given object from construction until disposal; a null object locks
  /// nothing.
  /// </summary>
  public class AdoNetLockGuard : IDisposable {
    private object       _thisLock;
    private readonly int _initialManagedThreadID;
    private readonly string _initialThreadName;
    private readonly object _myLock = new object();

    public AdoNetLockGuard(object thisLock) {
      lock( this._myLock ) {
        this._thisLock = thisLock;
        if( this._thisLock != null ) {
          Monitor.Enter(this._thisLock);
          this._initialManagedThreadID = Thread.CurrentThread.ManagedThreadId;
          this._initialThreadName      = Thread.CurrentThread.Name;
        }
      }
    }

    ~AdoNetLockGuard() {
      lock( this._myLock ) {
        this.doDispose(false);
      }
    }

    private void doDispose(bool disposing) {
      lock( this._myLock ) {
        var lockObj = this._thisLock;
        // Clearing the field before exiting makes a repeated call a no-op, so the monitor is
        // exited only once, and never by the finalizer thread, which does not own it.
        this._thisLock = null;
        if( lockObj != null && disposing ) {
          Monitor.Exit(lockObj);
        }
      }
    }

    public void Dispose() {
      lock( this._myLock ) {
        GC.SuppressFinalize( this );
        this.doDispose(true);
      }
    }
  }
}
