/*
 * Holds the database connection settings and fills them from the machine registry. Read opens the
 * Database section under RootRegKey in HKEY_LOCAL_MACHINE and copies seven values into the private
 * fields in a fixed order. It stops at the first one that is missing or cannot be converted, sets
 * Error and returns false. The XmlAttribute marks let XmlSerializer write and read the same
 * settings as attributes. The password is kept in its encrypted form and is decrypted each time
 * the Password property is read.
 */
using System.Xml.Serialization;
using System;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace TalviTo.LifeScience.Database
{
    public class SystemDatabase
    {
        #region "Constructors"
        public SystemDatabase()
        {
        }
        #endregion

        /// <summary>
        /// Read appends "\Database" to this path. The field is public, static and writable, so
        /// changing it redirects every later Read in the process.
        /// </summary>
        public static String RootRegKey = "Software\\WOW6432Node\\TalviTo\\nCounter\\DigitalAnalyzer\\Configuration2";

        #region "Properties"
        /// <summary>
        /// Set only by Read. It holds either the failing value name and exception message, such as
        /// "Port-...", or a message about the section key.
        /// </summary>
        public string Error
        {
            get
            {
                return m_Error;
            }
        }
        private string m_Error;
        /// <summary>
        /// The attribute name differs from the property name, so serialized XML uses "Name" for
        /// Database.
        /// </summary>
        [XmlAttribute(AttributeName = "Name", DataType = "string")]
        public string Database
        {
            get
            {
                return m_Database;
            }
            set
            {
                m_Database=value;
            }
        }
        private string m_Database;
        [XmlAttribute(AttributeName = "Datasource", DataType = "string")]
        public string DataSource
        {
            get
            {
                return m_DataSource;
            }
            set
            {
                m_DataSource = value;
            }
        }
        private string m_DataSource;
        [XmlAttribute(AttributeName = "Port", DataType = "int")]
        public int Port
        {
            get
            {
                return m_Port;
            }
            set
            {
                m_Port = value;
            }
        }
        private int m_Port;
        [XmlAttribute(AttributeName = "User", DataType = "string")]
        public string User
        {
            get
            {
                return m_User;
            }
            set
            {
                m_User = value;
            }
        }
        private string m_User;
        [XmlAttribute(AttributeName = "Password", DataType = "string")]
        public string Password
        {
            // Empty storage returns an empty string without calling Decrypt. Otherwise the stored
            // text must be Encrypt output, or the call throws.
            get
            {
                if (string.IsNullOrEmpty(m_Password)) return string.Empty;
                return NanoCryptography.Decrypt(m_Password);
            }
            // Stores the given text unchanged. Passing plain text here makes the next get fail
            // inside Decrypt.
            set
            {
                m_Password = value;
            }
        }
        private string m_Password;
        [XmlAttribute(AttributeName = "ConnectionTimeout", DataType = "int")]
        public int ConnectionTimeout
        {
            get
            {
                return m_ConnectionTimeout;
            }
            set
            {
                m_ConnectionTimeout = value;
            }
        }
        private int m_ConnectionTimeout;
        [XmlAttribute(AttributeName = "IntegratedSecurity", DataType = "boolean")]
        public bool IntegratedSecurity
        {
            get
            {
                return m_IntegratedSecurity;
            }
            set
            {
                m_IntegratedSecurity = value;
            }
        }
        private bool m_IntegratedSecurity;


        /// <summary>
        /// Opens the key read-only. Values are read in the order Name, Datasource, Port, User,
        /// Password, ConnectionTimeout, IntegratedSecurity. Fields read before a failure keep their
        /// new values. For example, if Port holds "abc", Convert.ToInt32 throws, Error becomes
        /// "Port-" plus the message, the method returns false, and Database and DataSource are
        /// already updated.
        /// </summary>
        public bool Read()
        {
            RegistryKey baseRegKey = Registry.LocalMachine;
            RegistryKey sectionRegKey = null;
            string sectionName = "Database";
            string keyName = "";
            try
            {
                keyName = string.Format("{0}\\{1}", RootRegKey, sectionName);
                sectionRegKey = baseRegKey.OpenSubKey(keyName, false);
                if (sectionRegKey != null)
                {
                    keyName = "Name";
                    try
                    {
                        // GetValue returns null for a missing value, so ToString throws and the
                        // missing value ends up in Error under its name.
                        m_Database = sectionRegKey.GetValue(keyName).ToString();
                    }
                    catch (Exception xp)
                    {
                        m_Error = string.Format("{0}-{1}", keyName, xp.Message);
                        return false;
                    }
                    keyName = "Datasource";
                    try
                    {
                        m_DataSource = sectionRegKey.GetValue(keyName).ToString();
                    }
                    catch (Exception xp)
                    {
                        m_Error = string.Format("{0}-{1}", keyName, xp.Message);
                        return false;
                    }
                    keyName = "Port";
                    try
                    {
                        // Converting through ToString accepts the value whether it is stored as a
                        // registry number or as a numeric string.
                        m_Port = Convert.ToInt32(sectionRegKey.GetValue(keyName).ToString());
                    }
                    catch (Exception xp)
                    {
                        m_Error = string.Format("{0}-{1}", keyName, xp.Message);
                        return false;
                    }
                    keyName = "User";
                    try
                    {
                        m_User = sectionRegKey.GetValue(keyName).ToString();
                    }
                    catch (Exception xp)
                    {
                        m_Error = string.Format("{0}-{1}", keyName, xp.Message);
                        return false;
                    }
                    keyName = "Password";
                    try
                    {
                        // Kept encrypted, because the Password getter decrypts on each read.
                        m_Password = sectionRegKey.GetValue(keyName).ToString();
                    }
                    catch (Exception xp)
                    {
                        m_Error = string.Format("{0}-{1}", keyName, xp.Message);
                        return false;
                    }
                    keyName = "ConnectionTimeout";
                    try
                    {
                        m_ConnectionTimeout = Convert.ToInt32(sectionRegKey.GetValue(keyName).ToString());
                    }
                    catch (Exception xp)
                    {
                        m_Error = string.Format("{0}-{1}", keyName, xp.Message);
                        return false;
                    }
                    keyName = "IntegratedSecurity";
                    try
                    {
                        // Boolean parsing accepts only "True" or "False" in any letter case. A
                        // value of 1 gives "1" and fails with Error "IntegratedSecurity-...".
                        m_IntegratedSecurity = Convert.ToBoolean(sectionRegKey.GetValue(keyName).ToString());
                    }
                    catch (Exception xp)
                    {
                        m_Error = string.Format("{0}-{1}", keyName, xp.Message);
                        return false;
                    }
                    sectionRegKey.Close();
                }
                else
                {
                    // A null key means the section path does not exist under HKEY_LOCAL_MACHINE.
                    m_Error = string.Format("Failed to open {0} section key of x5 system registry.", sectionName);
                    return false;
                }
            }
            catch (Exception xp)
            {
                // Catches failures while opening the section, for example when registry access is
                // denied.
                m_Error = string.Format("Failed to open {0} section key of x5 system registry - {1}.", sectionName, xp.Message);
                return false;
            }
            finally
            {
                // Runs on every early return as well, so the key is closed on all paths.
                if (sectionRegKey != null)
                    sectionRegKey.Close();
            }
            return true;
        }

        #endregion
    }
}
