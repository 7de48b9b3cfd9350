/*
 * Runs one operation and, whatever its end, its release step. When the operation throws, the
 * owner raises RepeatActionRaised with the exception and the message; the handler sets Stop to
 * give up, which sets m_stop and lets the exception go on to the caller, or leaves it clear to run
 * the operation again.
 */
using System;

namespace K3AdoNetImpl
{
    public class RepeatAction
    {
        public delegate void OperationExecutor(RepeatAction me);

        public bool m_stop = false;

        public RepeatAction(AdoBaseImpl owner, OperationExecutor operation, OperationExecutor release, string message)
        {
            while (true)
            {
                try
                {
                    operation(this);
                    return;
                }
                catch (Exception x)
                {
                    K3AdoRepeatActionArgs args = new K3AdoRepeatActionArgs { Exception = x, Message = message };
                    owner.RaiseRepeatAction(args);
                    if (args.Stop)
                    {
                        m_stop = true;
                        throw;
                    }
                }
                finally
                {
                    release(this);
                }
            }
        }
    }
}
