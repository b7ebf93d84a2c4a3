
/*
 * Holds the result of a registration: the user, keys and active SNS accounts. accountWithPlatform
 * returns the first active account on the given platform, or null.
 */
namespace Evmeria.Tordelin.Models
{
	using System.Collections.Generic;

	public class RegistrationResult {

		public AccountDataEntry user;
		public string securityHash;
		public List<SnsAccount> activeSnsAccounts;
		public string bindingKey;
		public long generatedAt;
		public string localSnsId;

		public SnsAccount accountWithPlatform(ThirdPartySns s){
			foreach (var acc in activeSnsAccounts) {
				if (acc.SnsPlatform == s) {
					return acc;
				}
			}
			return null;
		}
	}

}
