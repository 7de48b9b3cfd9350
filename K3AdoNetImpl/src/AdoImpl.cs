/*
 * Base class for the implementation objects in this namespace. It keeps the last exception seen,
 * reports errors to the host through the ExceptionRaised event, and exposes a second event for
 * repeat-action prompts. Derived classes catch their own exceptions and call logError; the host
 * can then ask for the code or text of the last failure. The static constructor sets the process
 * culture once, before any derived type is first used.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;

namespace K3AdoNetImpl
{
    public class K3AdoExceptionArgs : EventArgs
    {
        public Exception Exception { get; set; }
        public string Message { get; set; }
    }

    public class K3AdoRepeatActionArgs : EventArgs
    {
        public Exception Exception { get; set; }
        public string Message { get; set; }
        public bool Stop { get; set; }
    }

    public class AdoBaseImpl
    {
        public event EventHandler<K3AdoExceptionArgs> ExceptionRaised;
        public event EventHandler<K3AdoRepeatActionArgs> RepeatActionRaised;
        /// <summary>
        /// When false, logError still records exceptions for GetLastErrorCode and
        /// GetLastErrorString but raises no event.
        /// </summary>
        protected bool m_showErrors = true;
        private Exception m_lastError = null;

        public AdoBaseImpl()
        {
        }

        static AdoBaseImpl()
        {
            // Установим локаль для прочитывания/записи:
            // -- дробных чисел - с точкой в качестве разделителя
            setDefaultCulture("ru-RU");
        }

        public void ShowErrors(bool show)
        {
            m_showErrors = show;
        }

        /// <summary>
        /// Gives the SQL Server error number for a SqlException and the ErrorCode for an
        /// ExternalException, such as a COM error. It gives 0 for any other exception, or when
        /// nothing has been logged.
        /// </summary>
        public int GetLastErrorCode()
        {
            if (m_lastError != null)
            {
                if (m_lastError is System.Data.SqlClient.SqlException)
                {
                    return (m_lastError as System.Data.SqlClient.SqlException).Number;
                }
                else if (m_lastError is System.Runtime.InteropServices.ExternalException)
                {
                    return (m_lastError as System.Runtime.InteropServices.ExternalException).ErrorCode;
                }
            }
            return 0;
        }

        public string GetLastErrorString()
        {
            if (m_lastError != null)
            {
                if (m_lastError is System.Data.SqlClient.SqlException)
                {
                    System.Data.SqlClient.SqlException x = m_lastError as System.Data.SqlClient.SqlException;
                    // SQL errors are formatted with their number, message, line number and
                    // procedure name through the STR_SQLEXCEPTION_FMT template.
                    return string.Format(Strings.STR_SQLEXCEPTION_FMT, x.Number, x.Message, x.LineNumber, x.Procedure);
                }
                else
                {
                    return m_lastError.Message;
                }
            }
            return string.Empty;
        }

        public string GetLastErrorDescription()
        {
            return GetLastErrorString();
        }

        public void RaiseRepeatAction(K3AdoRepeatActionArgs args)
        {
            // With no handler to ask, the action is given up.
            args.Stop |= (RepeatActionRaised == null);
            RepeatActionRaised?.Invoke(this, args);
        }

        protected void logError(Exception e)
        {
            m_lastError = e;
            if (m_showErrors)
            {
                K3AdoExceptionArgs args = new K3AdoExceptionArgs { Exception = e };
                ExceptionRaised?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Message-only errors go to the event but do not replace m_lastError, so the last-error
        /// getters keep describing the last exception.
        /// </summary>
        protected void logError(string msg)
        {
            if (m_showErrors)
            {
                K3AdoExceptionArgs args = new K3AdoExceptionArgs { Exception = null, Message = msg };
                ExceptionRaised?.Invoke(this, args);
            }
        }

        private static void setDefaultCulture(string cultureName)
        {
            System.Text.Encoding enconding = System.Text.Encoding.GetEncoding("windows-1251");

            // Creates the named culture, changes its decimal separator, and stores it by
            // reflection in CultureInfo's private static fields for the default and default UI
            // cultures. If those fields cannot be set, the exception is swallowed and the defaults
            // stay as they were.
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CreateSpecificCulture(cultureName);
            ci.NumberFormat.NumberDecimalSeparator = ".";
            Type cit = typeof(System.Globalization.CultureInfo);
            try
            {
                cit.InvokeMember("s_userDefaultCulture", BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static, null, ci, new object[] { ci });
                cit.InvokeMember("s_userDefaultUICulture", BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static, null, ci, new object[] { ci });
            }
            catch { }
        }
    }
}
