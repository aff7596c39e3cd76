using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace Siemens.Welrator.eaSie.Core.Services
{
    /// <summary>
    /// Isolated storage lock file scope - based on isolated storage: usable from every Windows identity.
    /// </summary>
    public class IsolatedStorageLockFileScope : IDisposable
    {
        /// <summary>
        /// Times are in milliseconds. Each wait, for the mutex and for the lock, lasts up to 10 s.
        /// The first retry comes after 100 ms and further retries every 1 s.
        /// </summary>
        private const int LOCK_TIMEOUT = 10000;
        private const int LOCK_DUE_TIME = 100;
        private const int LOCK_TIMEOUT_PERIOD = 1000;
        /// <summary>
        /// The "Global\" prefix shares the mutex across sessions. It serializes only the
        /// check-and-create step, not the time the file lock is held.
        /// </summary>
        private const string SYSTEM_FILE_SYNC_MUTEX_NAME = "Siemens.Welrator.eaSie.Core.Services.IsolatedStorageLockFileScope_Mutex";

        private readonly ManualResetEvent LockIsSucceededEvent = new ManualResetEvent(false);
        
        private readonly IsolatedStorageFile _isolatedContext;
        private IsolatedStorageFileStream _lockFileStream;
        private bool _isLocked;

        private readonly Object _syncObj = new object();

        private readonly ILogger _log;

        private Timer _periodicTimer;
        private readonly string _lockFilename;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Siemens.Welrator.eaSie.Core.Services.IsolatedStorageLockFileScope"/> class.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <param name="lockFilename">Lock filename.</param>
        /// <param name="isf">Isf.</param>
        public IsolatedStorageLockFileScope(ILogger log, string lockFilename, IsolatedStorageFile isf)
        {
            try
            {
                _log = log;

                _lockFilename = lockFilename;
                _isolatedContext = isf;

                Mutex systemFileSync = new Mutex(false, @"Global\" + SYSTEM_FILE_SYNC_MUTEX_NAME);

                try
                {
                    bool hasHandle = false;
                    try
                    {
                        try
                        {
                            // On timeout a TimeoutException is thrown. The outer catch logs it,
                            // and the constructor then throws SynchronizationLockException.
                            hasHandle = systemFileSync.WaitOne(LOCK_TIMEOUT, false);
                            if (hasHandle == false)
                            {
                                log.LogError("Timeout waiting for exclusive access");
                                throw new TimeoutException("Timeout waiting for exclusive access");
                            }
                        }
                        catch (AbandonedMutexException)
                        {
                            // the mutex was abandoned in another process, it will still get aquired
                            hasHandle = true;
                        }


                        // An existing file may be locked by another scope, so the lock is retried
                        // on a timer instead of failing. A file left behind by a process that
                        // ended is taken over once no one holds its range.
                        if (isf != null && isf.FileExists(_lockFilename))
                        {
                            StartPeriodicTimer(this.TryCreateLock);
                        }
                        else
                        {
                            // An IOException here is not retried. It reaches the outer catch, and
                            // the constructor throws.
                            OpenFileAndCreateLock(LockIsSucceededEvent);
                        }
                    }
                    finally
                    {
                        // The mutex is released before waiting for the event, so other processes
                        // can do their check while this one polls.
                        if (hasHandle) 
                            systemFileSync.ReleaseMutex();
                    }
                }
                finally
                {
                    systemFileSync?.Dispose();
                }

                /* Wait for the first event that tells us if the lock 
                 * attempt has succeeded or not.
                 */
                LockIsSucceededEvent.WaitOne(LOCK_TIMEOUT);
                // The timer is stopped after the event fires or 10 s pass, whether or not the lock
                // was taken.
                StopPeriodicTimer();
            }
            catch (Exception ex)
            {
                // Failures are only logged here. The _isLocked check below turns every one of them
                // into SynchronizationLockException.
                log.LogError($"IsolatedStorageLockFileScope construction failed. Details: {ex}");
            }

            if (_isLocked == false)
            {
                _lockFileStream?.Close();
                throw new SynchronizationLockException("Cannot create lockfile '" + _lockFilename + "' in isolated storage context.");
            }
        }

        private void TryCreateLock(Object state)
        {
            ManualResetEvent lockIsSucceededEvent = state as ManualResetEvent;
            
            // If an earlier tick already succeeded, this tick only signals again.
            if (_isLocked)
            {
                lockIsSucceededEvent?.Set();
                return;
            }

            // An IOException means another holder has the range locked, and the next tick retries.
            try
            {
                OpenFileAndCreateLock(lockIsSucceededEvent);
                StopPeriodicTimer();
            }
            catch (IOException)
            {
                /* known error: IOException, due to file is locked by someone else */
            }
            catch (Exception ex) when(!(ex is IOException))
            {
                /* failures while trying to get a lock. */
                _log.LogError($"caught exception {ex} while trying to lock file {_lockFilename}");
            } 
        }

        private void OpenFileAndCreateLock(ManualResetEvent lockSucceededEvent)
        {
            if (lockSucceededEvent == null)
                throw new ArgumentNullException("lockSucceededEvent");

            // The stream is opened once and reused by every retry. Only the Lock call is repeated.
            if (_lockFileStream == null)
            {
                /* open access to the file for other scopes. 
                 * this will not prevent this scope holder to lock the file.
                 * or breaking out of the scope.
                 */
                _lockFileStream = new IsolatedStorageFileStream(_lockFilename, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read, _isolatedContext);

                // put our process number inside lock file
                StreamWriter writer = new StreamWriter(_lockFileStream);
                // The process id gives the file a non-zero length, so the locked range is never
                // empty. For example, id 4321 gives a 4-byte range.
                writer.Write(Process.GetCurrentProcess().Id);
                writer.Flush();
            }

            /* take the lock */
            _lockFileStream.Lock(0, _lockFileStream.Length);

            /* signal we have succeeded */
            lock (_syncObj)
            {
                _isLocked = true;
            }

            lockSucceededEvent.Set();
        }

        private void StartPeriodicTimer(TimerCallback callback)
        {
            if (_periodicTimer != null)
                StopPeriodicTimer();

            // The event is passed as timer state so that TryCreateLock can signal the waiting
            // constructor.
            _periodicTimer = new Timer(
                callback,
                LockIsSucceededEvent,
                LOCK_DUE_TIME,
                LOCK_TIMEOUT_PERIOD);
        }

        private void StopPeriodicTimer()
        {
            // Disposing does not wait for a callback already running, and the field keeps the
            // disposed timer.
            _periodicTimer?.Dispose();
        }

        /// <summary>
        /// Releases all resources used by this
        /// <see cref="Siemens.Welrator.eaSie.Core.Services.IsolatedStorageLockFileScope"/> object.
        /// </summary>
        /// <remarks>Call <see cref="Dispose()"/> when you are finished using the
        /// <see cref="Siemens.Welrator.eaSie.Core.Services.IsolatedStorageLockFileScope"/>. The
        /// <see cref="Dispose()"/> method leaves the
        /// <see cref="Siemens.Welrator.eaSie.Core.Services.IsolatedStorageLockFileScope"/> in an unusable state. After
        /// calling <see cref="Dispose()"/>, you must release all references to the
        /// <see cref="Siemens.Welrator.eaSie.Core.Services.IsolatedStorageLockFileScope"/> so the garbage collector can
        /// reclaim the memory that the
        /// <see cref="Siemens.Welrator.eaSie.Core.Services.IsolatedStorageLockFileScope"/> was occupying.</remarks>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Runs once. The file is unlocked before it is closed. The lock file is deleted even
            // if Unlock throws, so the next scope locks directly instead of polling.
            if (!disposed && disposing)
            {
                try
                {
                    StopPeriodicTimer();
                    if (_isLocked)
                    {
                        _lockFileStream?.Unlock(0, _lockFileStream.Length);
                    }
                }
                finally
                {
                    _lockFileStream?.Close();
                    _lockFileStream = null;
                    LockIsSucceededEvent.Dispose();
                    _isolatedContext.DeleteFile(_lockFilename);
                }
            }

            disposed = true;
        }
    }
}
