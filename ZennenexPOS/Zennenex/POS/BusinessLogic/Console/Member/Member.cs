using Zennenex.POS.Members.Business;

namespace Zennenex.POS.BusinessLogic.Console.Member
{
    public static class Member
    {
        /// <summary>
        /// Saves a new member with its phones and returns it with its new Id.
        /// </summary>
        public static Model.Members.EntityModels.Member AddMember(Model.Members.EntityModels.Member member)
        {
            return new MemberService().Add(member);
        }
    }
}
