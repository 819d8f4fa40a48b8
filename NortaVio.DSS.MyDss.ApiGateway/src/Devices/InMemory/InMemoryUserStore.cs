/*
 * Keeps users in an in-memory list, either a new empty one or one the caller supplies and keeps
 * sharing. Get returns the first user whose Uid is exactly equal, or null.
 */
using NortaVio.DSS.MyDss.ApiGateway.Devices.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NortaVio.DSS.MyDss.ApiGateway.Devices.InMemory
{
	public class InMemoryUserStore : IUserStore
	{
		private readonly IList<MyDssUser> users;

		public InMemoryUserStore()
		{
			this.users = new List<MyDssUser>();
		}

		public InMemoryUserStore(IList<MyDssUser> users)
		{
			this.users = users ?? throw new ArgumentNullException(nameof(users));
		}

		public IQueryable<MyDssUser> Users => this.users.AsQueryable();

		public MyDssUser Get(string userId)
		{
			return this.users.FirstOrDefault(u => u.Uid == userId);
		}

		public string Create(MyDssUser user)
		{
			// No duplicate check is made, so when Uids repeat, Get returns the earlier entry.
			this.users.Add(user);
			return user.Uid;
		}
	}
}
