/*
 * Holds one role type, which is given at construction and can be changed later through RoleType.
 */
namespace TalviTo.LifeScience.Database
{
    public class Role
    {
        #region "Constructors"
        public Role(RoleClassType roleType)
        {
            RoleType = roleType;
        }
        #endregion

        public RoleClassType RoleType { get; set; }
    }
}
