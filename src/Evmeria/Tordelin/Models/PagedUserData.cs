/*
 * One page of user accounts, paired with a next string.
 */
namespace Evmeria.Tordelin.Models
{
	using System.Collections.Generic;

	public class PagedUserData
	{
		public List<AccountDataEntry> users;
		public string next;
	}
}
