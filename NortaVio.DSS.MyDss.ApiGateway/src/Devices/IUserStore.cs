/*
 * Store of MyDssUser entities: a queryable set, a lookup by userId, and Create, which returns a
 * string.
 */
using NortaVio.DSS.MyDss.ApiGateway.Devices.Entities;
using System.Linq;

namespace NortaVio.DSS.MyDss.ApiGateway.Devices
{
    public interface IUserStore
    {
        IQueryable<MyDssUser> Users { get; }

        MyDssUser Get(string userId);

        string Create(MyDssUser user);
    }
}
