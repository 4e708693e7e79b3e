using System;
using System.Linq.Expressions;
using Zennenex.POS.Model.Members.EntityModels;

namespace Zennenex.POS.Members.Business.Shared
{
    public interface IMemberService
    {
        /// <summary>
        /// The first member that matches, with its phones, or null.
        /// </summary>
        Member GetSingle(Expression<Func<Member, bool>> predicate);

        /// <summary>
        /// Saves the member's fields and, when given, replaces its phones; returns the member as stored.
        /// </summary>
        Member Edit(Member member);
    }
}
