using System;
using System.Threading;

namespace CA.Core.Extensions.System.Threading
{
    /// <summary>
    /// Helpers that run an operation inside a ReaderWriterLockSlim lock. If a suitable lock is
    /// already held, the operation runs directly.
    /// </summary>
    public static class ReaderWriterLockSlimExtensions
    {
        /// <summary>
        /// An extension to be use instead of the lock statement to get a read resource lock on a ReaderWriterLockSlim instance.
        /// </summary>
        /// <remarks>>
        /// This extension does not support recursive (reentrant) locks. If previously locked, the operation will be executed without
        /// locking to get a locked resource.
        /// </remarks>
        public static void Read(this ReaderWriterLockSlim instance, Action operation)
        {
            Read(instance, () =>
            {
                operation();
                return 0;
            });
        }

        /// <summary>
        /// An extension to be use instead of the lock statement to get a read resource lock on a ReaderWriterLockSlim instance.
        /// </summary>
        /// <remarks>>
        /// This extension does not support recursive (reentrant) locks. If previously locked, the operation will be executed without
        /// locking to get a locked resource.
        /// </remarks>
        public static T Read<T>(this ReaderWriterLockSlim instance, Func<T> operation)
        {
            // An existing write lock is enough for reading, so no read lock is taken under it.
            if (instance.IsReadLockHeld || instance.IsWriteLockHeld)
                return operation();

            // Entered before try, so a failed EnterReadLock is not hidden by an ExitReadLock
            // without the lock held.
            instance.EnterReadLock();
            try
            {
                return operation();
            }
            finally
            {
                instance.ExitReadLock();
            }
        }

        /// <summary>
        /// An extension to be use instead of the lock statement to get a write resource lock on a ReaderWriterLockSlim instance.
        /// </summary>
        /// <remarks>>
        /// This extension does not support recursive (reentrant) locks. If previously locked, the operation will be executed without
        /// locking to get a locked resource.
        /// </remarks>
        public static void Write(this ReaderWriterLockSlim instance, Action operation)
        {
            Write(instance, () =>
            {
                operation();
                return 0;
            });
        }

        /// <summary>
        /// An extension to be use instead of the lock statement to get a write resource lock on a ReaderWriterLockSlim instance.
        /// </summary>
        /// <remarks>>
        /// This extension does not support recursive (reentrant) locks. If previously locked, the operation will be executed without
        /// locking to get a locked resource.
        /// </remarks>
        public static T Write<T>(this ReaderWriterLockSlim instance, Func<T> operation)
        {
            // An existing read lock alone does not skip this step, and EnterWriteLock under a read
            // lock throws LockRecursionException.
            if (instance.IsWriteLockHeld)
                return operation();

            instance.EnterWriteLock();
            try
            {
                return operation();
            }
            finally
            {
                instance.ExitWriteLock();
            }
        }
    }
}
