/*
 * Steps through the rows of a DataView forwards or backwards. First places the cursor on the first
 * or last row, and Next moves one step and reports whether the cursor is still inside the view.
 */
using System.Data;

namespace K3AdoNetImpl
{
    class FindIterator
    {
        public static int SEARCH_FWD = 1;
        public static int SEARCH_BKWD = -1;

        private DataView m_view;
        private int m_dir;
        private int m_curPos;

        public FindIterator(DataView view, int dir)
        {
            m_view = view;
            m_dir = dir;
            m_curPos = Utils.INVALID_VALUE;
        }

        public bool First()
        {
            if (m_view.Count > 0)
            {
                // Any direction other than SEARCH_BKWD counts as forward. For three rows searched
                // backwards, First gives position 2, and Next gives 1, then 0, then false.
                m_curPos = m_dir == SEARCH_BKWD ? m_view.Count - 1 : 0;
                return true;
            }
            return false;
        }

        public bool Next()
        {
            if(m_dir == SEARCH_BKWD)
            {
                --m_curPos;
            }
            else
            {
                ++m_curPos;
            }
            return m_curPos >= 0 && m_curPos < m_view.Count;
        }

        public DataRowView CurrentRow
        {
            get
            {
                return m_view[m_curPos];
            }
        }
    }
}
