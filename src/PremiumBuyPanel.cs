using UnityEngine;

/// <summary>
/// The info canvas panel offering premium purchase; InfoCanvas shows it in place of the info panel
/// for premium media, and its buttons call PhotoShpereBase's IAP taps.
/// </summary>
public class PremiumBuyPanel : MonoBehaviour
{
}
