/*
 * Holds initYaw and isPremium decoded from a media's extraMetaJson.
 */
using UnityEngine;

namespace Evmeria.Tordelin.Models
{
	public class MediaExtraMeta {
		public int initYaw;
		public bool isPremium;
	}
}
