// Stand-in for the Google Mobile Ads plug-in (GoogleMobileAds.Api): banners and interstitials keep their loaded/shown state and print it; no ad is served.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
	public enum AdPosition
	{
		Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight, Center
	}

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize(320, 50, "Banner");
		public static readonly AdSize Leaderboard = new AdSize(728, 90, "Leaderboard");

		private string name;

		public int Width { get; private set; }
		public int Height { get; private set; }

		private AdSize(int width, int height, string name)
		{
			Width = width;
			Height = height;
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}
	}

	public class AdRequest
	{
		public List<string> Keywords { get; private set; }

		private AdRequest(Builder builder)
		{
			Keywords = new List<string>(builder.keywords);
		}

		public class Builder
		{
			internal List<string> keywords = new List<string>();

			public Builder AddKeyword(string keyword)
			{
				keywords.Add(keyword);
				return this;
			}

			public AdRequest Build()
			{
				return new AdRequest(this);
			}
		}
	}

	public class BannerView
	{
		public string AdUnitId { get; private set; }
		public AdSize Size { get; private set; }
		public AdPosition Position { get; private set; }
		public bool IsLoaded { get; private set; }
		public bool IsShown { get; private set; }

		public BannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
			AdUnitId = adUnitId;
			Size = adSize;
			Position = position;
			// A new banner is displayed by default, as the plug-in does.
			IsShown = true;
			Print("created (" + adSize + ")");
		}

		public void LoadAd(AdRequest request)
		{
			IsLoaded = true;
			Print("loaded (keywords: " + string.Join(",", request.Keywords) + "; no ad is served)");
		}

		public void Show()
		{
			IsShown = true;
			Print("shown");
		}

		public void Hide()
		{
			IsShown = false;
			Print("hidden");
		}

		private void Print(string what)
		{
			Console.WriteLine("[Ads] banner " + Position.ToString().ToLowerInvariant() + " " + what);
		}
	}

	public class InterstitialAd
	{
		public event EventHandler<EventArgs> AdClosed;

		public string AdUnitId { get; private set; }
		public bool IsShown { get; private set; }
		private bool loaded;

		public InterstitialAd(string adUnitId)
		{
			AdUnitId = adUnitId;
			Console.WriteLine("[Ads] interstitial created");
		}

		public void LoadAd(AdRequest request)
		{
			// Loaded at once and synchronously. In the plug-in, IsLoaded turns true only after an
			// ad arrives from the network.
			loaded = true;
			Console.WriteLine("[Ads] interstitial loaded (no ad is served)");
		}

		public bool IsLoaded()
		{
			return loaded;
		}

		// Nothing is displayed, so the interstitial closes as soon as it is shown; it can be shown once.
		public void Show()
		{
			if (!loaded)
			{
				Console.WriteLine("[Ads] interstitial not loaded");
				return;
			}
			loaded = false;
			IsShown = true;
			Console.WriteLine("[Ads] interstitial shown");
			IsShown = false;
			Console.WriteLine("[Ads] interstitial closed");
			if (AdClosed != null)
				AdClosed(this, EventArgs.Empty);
		}

		public void Destroy()
		{
			loaded = false;
			Console.WriteLine("[Ads] interstitial destroyed");
		}
	}
}
