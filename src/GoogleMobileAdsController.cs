/*
 * Creates the app's two banner ads, one at the top of the screen and one at the bottom, and keeps
 * one interstitial ad loaded. Awake builds the banners, hides them and then loads them, so they
 * stay out of sight until other code, such as GameState's screen changes, calls Show. The
 * interstitial is recreated and reloaded each time one closes.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;

public class GoogleMobileAdsController : MonoBehaviour {

    public static GoogleMobileAdsController Instance;

    public BannerView BannerViewTop;
    public BannerView BannerViewBottom;
    private InterstitialAd interstitial;

    #region Monobehavior

    void Awake() {
        Instance = this;

        string bannerID = "YOUR_BANNER_AD_UNIT_ID";

        // Tablets get the larger Leaderboard size, other devices the standard Banner size, at the
        // same positions.
        if (Helpers.IsTablet()) {
            BannerViewTop = new BannerView(bannerID, AdSize.Leaderboard, AdPosition.Top);
            BannerViewBottom = new BannerView(bannerID, AdSize.Leaderboard, AdPosition.Bottom);
        } else {
            BannerViewTop = new BannerView(bannerID, AdSize.Banner, AdPosition.Top);
            BannerViewBottom = new BannerView(bannerID, AdSize.Banner, AdPosition.Bottom);
        }

        // Hidden before loading, so both banners stay out of view until a screen change calls
        // Show.
        BannerViewTop.Hide();
        BannerViewBottom.Hide();

        RequestInterstitial();

        BannerViewTop.LoadAd(createAdRequest());
        BannerViewBottom.LoadAd(createAdRequest());
    }

    #endregion Monobehavior

    #region Loader

    public void RequestBottomBanner() {
        BannerViewBottom.LoadAd(createAdRequest());
    }

    public void RequestInterstitial() {

        string interstitialID = "YOUR_INTERSTITIAL_AD_UNIT_ID";

        // An interstitial can be shown only once, so a new one is created and loaded each time;
        // the one it replaces is released.
        if (interstitial != null) {
            interstitial.AdClosed -= HandleInterstitialClosed;
            interstitial.Destroy();
        }
        interstitial = new InterstitialAd(interstitialID);

        // Hooking the close event on each new ad is what keeps the reload cycle going.
        interstitial.AdClosed += HandleInterstitialClosed;

        interstitial.LoadAd(createAdRequest());
    }

    public void ShowInterstitial() {
        // Shows the interstitial only once it has finished loading; otherwise it prints a message
        // and returns without retrying.
        if (interstitial.IsLoaded()) {
            interstitial.Show();
        } else {
            print("Interstitial is not ready yet.");
        }
    }

    /// <summary>
    /// Every banner and interstitial request carries the keyword game.
    /// </summary>
    AdRequest createAdRequest() {
        AdRequest.Builder builder = new AdRequest.Builder();
        // Keywords
        builder.AddKeyword("game");
        // Build Request
        return builder.Build();
    }

    #endregion Loader

    #region Handlers

    public void HandleInterstitialClosed(object sender, EventArgs args) {
        // Each closed interstitial triggers the creation and load of a fresh one.
        RequestInterstitial();
    }

    #endregion Handlers
}
