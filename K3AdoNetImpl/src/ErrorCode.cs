/*
 * Integer outcome codes: zero for success and three distinct nonzero failure kinds.
 */
namespace K3AdoNetImpl
{
    public class ErrorCode
    {
        public static int eOk = 0;
        public static int eFailure = 1;
        public static int eNotImplemented = 2;
        public static int eUnsupported = 3;
    }
}
