/*
 * Carries the outcome of an operation: an error ID, error text, a message, an argument array and a
 * success flag. A new instance starts as unsuccessful with no arguments, and every property is a
 * plain get/set over its field. The copy constructor and Clone copy all five fields, but the Args
 * array reference is shared, so changing an element through the clone also changes it in the
 * original.
 */
using System;
using TalviTo.DualUse.IO;

namespace TalviTo.DualUse
{
    public class WorkResult : ICloneable
    {
        ErrorID m_ErrorCode;
        string m_Error;
        string[] m_Args;
        string m_Message;
        bool m_Successful;

        public WorkResult()
        {
            m_Args = null;
            m_Successful = false;
        }

        /// <summary>
        /// The source instance must not be null, because its fields are read directly.
        /// </summary>
        public WorkResult(WorkResult info)
        {
            m_ErrorCode = info.m_ErrorCode;
            m_Error = info.m_Error;
            m_Successful = info.m_Successful;
            m_Message = info.m_Message;
            m_Args = info.m_Args;
        }
        #region ICloneable Members

        public object Clone()
        {
            return new WorkResult(this);
        }

        #endregion

        public ErrorID ErrorCode
        {
            get
            {
                return m_ErrorCode;
            }
            set
            {
                m_ErrorCode = value;
            }
        }
        public string Error
        {
            get
            {
                return m_Error;
            }
            set
            {
                m_Error = value;
            }
        }
        public string[] Args
        {
            get
            {
                return m_Args;
            }
            set
            {
                m_Args = value;
            }
        }

        public string Message
        {
            get
            {
                return m_Message;
            }
            set
            {
                m_Message = value;
            }
        }
        public bool Successful
        {
            get
            {
                return m_Successful;
            }
            set
            {
                m_Successful = value;
            }
        }
    }
}
