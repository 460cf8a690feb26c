/*
 * Holds one user's account data: identity, credentials, contact details, role, activity flag and
 * login tracking. The copy constructor copies every stored property and builds a new Role object.
 * IsAdmin and IsService are computed from the role on each read. ILifeScienceDatabase passes
 * accounts in this form.
 */
using System;
using System.Net;

namespace TalviTo.LifeScience.Database
{
    public class UserAccount
    {
        #region "Constructors"
        public UserAccount() { }
        public UserAccount(string name, string email)
        {
            Name = name;
            Email = email;
        }

        /// <summary>
        /// A null source leaves every property at its default. IPAddress and strings are copied by
        /// reference, but RoleInfo gets a new Role built from the source's RoleType, so the copy
        /// never shares a role object with the source.
        /// </summary>
        public UserAccount(UserAccount ua)
        {
            if (ua == null) return;
            ID = ua.ID;
            Name = ua.Name;
            Active = ua.Active;
            CreatedDate = ua.CreatedDate;
            UpdatedDate = ua.UpdatedDate;
            Password = ua.Password;
            DisplayName = ua.DisplayName;
            Email = ua.Email;
            Notes = ua.Notes;
            if (ua.RoleInfo != null) RoleInfo = new Role(ua.RoleInfo.RoleType);
            FailedLogins = ua.FailedLogins;
            LastLoginAttempt = ua.LastLoginAttempt;
            LastIPAddress = ua.LastIPAddress;
        }
        #endregion

        #region "Properties"
        public int ID { get; set; }

        public string Name { get; set; }

        public string Password { get; set; }

        public string Email { get; set; }
        
        public int Active { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime UpdatedDate { get; set; }

        public string DisplayName { get; set; }

        public Role RoleInfo { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// False when RoleInfo is null. Both the TalviTo and Administrator roles count as admin.
        /// </summary>
        public bool IsAdmin { get { return (RoleInfo != null && (RoleInfo.RoleType == RoleClassType.TalviTo || RoleInfo.RoleType == RoleClassType.Administrator)); } }

        /// <summary>
        /// Only the TalviTo role counts, so every account where IsService is true also has IsAdmin
        /// true.
        /// </summary>
        public bool IsService { get { return (RoleInfo != null && RoleInfo.RoleType == RoleClassType.TalviTo); } }

        public int FailedLogins { get; set; }

        public DateTime LastLoginAttempt { get; set; }

        public IPAddress LastIPAddress { get; set; }
        #endregion
    }
}
