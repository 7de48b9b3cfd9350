/*
 * A database compaction entry point that always throws this namespace's NotSupportedException.
 */
using System;

namespace K3AdoNetImpl
{
    public class JetEngineImpl : AdoBaseImpl
    {
        // JetEngine
        public bool CCompactDatabase(string strDatabaseSource, string strDatabaseDestination)
        {
            throw new NotSupportedException();
        }
    }
}
