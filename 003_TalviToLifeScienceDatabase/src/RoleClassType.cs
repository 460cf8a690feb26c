/*
 * Role levels numbered from 1. UserAccount treats TalviTo and Administrator as admin roles.
 */
using System.Runtime.Serialization;

namespace TalviTo.LifeScience.Database
{
	public enum RoleClassType
	{
		[EnumMember]
		TalviTo = 1,

		[EnumMember]
		Administrator,

		[EnumMember]
		General,

        [EnumMember]
        AlertOnly,

		[EnumMember]
		None
	};
}
