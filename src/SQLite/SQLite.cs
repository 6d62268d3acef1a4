#if NO_LIB_LOADER
#undef WINDOWS_PHONE
#undef WINDOWS7
#endif

#pragma warning disable 1591

#pragma warning disable 219

using System;
using System.Collections.Generic;
using System.Threading;

namespace SQLite
{
    /// <summary>
    /// Represents the result of a create table command
    /// </summary>
    public class CreateTablesResult
    {
        /// <summary>
        /// Gets the table to results dictionary.
        /// </summary>
        /// <value>The results.</value>
        public Dictionary<Type, int> Results { get; private set; }

        internal CreateTablesResult()
        {
            Results = new Dictionary<Type, int>();
        }
    }

    class SQLiteConnectionWithLock : SQLiteConnection
    {
        private readonly object _lockPoint = new object();

        public SQLiteConnectionWithLock(SQLiteConnectionString connectionString, SQLiteOpenFlags openFlags)
            : base(connectionString.DatabasePath, openFlags, connectionString.StoreDateTimeAsTicks)
        {
        }

        public IDisposable Lock()
        {
            return new LockWrapper(_lockPoint);
        }

        private class LockWrapper : IDisposable
        {
            private object _lockPoint;

            public LockWrapper(object lockPoint)
            {
                _lockPoint = lockPoint;
                Monitor.Enter(_lockPoint);
            }

            public void Dispose()
            {
                Monitor.Exit(_lockPoint);
            }
        }
    }
}
