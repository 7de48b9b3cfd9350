/*
 * A column name and its length, as SetMarginPage reads them from REPFIELD for InitPage.
 */
namespace FReportLibrary
{
    public class KEYVAL
    {
        public string Key;
        public int Val;

        public KEYVAL(string key, int val)
        {
            Key = key;
            Val = val;
        }
    }
}
