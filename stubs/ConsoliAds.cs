// Stand-in for the ConsoliAds plug-in (ConsoliAds and its namespace ConsoliDLL, which the Firebase
// script imports and does not use). No ad network is reached: it says what it was asked to do.
using UnityEngine;

namespace ConsoliDLL { class Unused { } }

public class ConsoliAds
{
    public static ConsoliAds Instance { get; } = new ConsoliAds();
    public void initialize(bool userConsent) => Debug.Log("ConsoliAds: initialized, consent " + userConsent);
    public void ShowInterstitial(int sceneIndex) => Debug.Log("ConsoliAds: interstitial " + sceneIndex);
}
