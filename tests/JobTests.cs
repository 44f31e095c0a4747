using System.IO;
using System.Linq;
using SelvoVik;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each job through SelvovikManager under the stand-in's player loop, on a 640x1136 portrait screen:
// the SDK's 320x568 GUI layout is drawn at twice its size, so the taps below are its rects doubled.
public class JobTests
{
    [Fact]
    public void ShowBeforeSessionWarnsAndCallsBack()
    {
        Game.EndSession();
        int hidden = 0, mark = Game.Mark();
        Game.manager.ShowFullpage(() => hidden++);
        Game.manager.ShowIcon();
        Assert.Equal(1, hidden);
        Assert.Equal(2, Game.Since(mark).Split("WARNING: Session not started").Length - 1);
    }

    [Fact]
    public void StartSessionReportsInstallOnceAndSavesAssets()
    {
        Game.EndSession();
        Session.storage = new Storage();
        foreach (var file in Directory.GetFiles(Application.persistentDataPath)) File.Delete(file);
        Game.StartSession();
        var json = Path.Combine(Application.persistentDataPath, "selvovik.json");
        Game.RunUntil(() => File.Exists(json));
        Assert.Contains("\"installed\":true", File.ReadAllText(json));
        Assert.Equal(Session.sessionId + " android-key", Game.server.Records("session").Last());
        Assert.Equal(1, Game.Count("install", null));

        Game.EndSession();
        Session.storage = Utility.LoadStorage();
        Game.StartSession();
        Host.Run(0.5f);
        Assert.Equal(0, Game.Count("install", null));
    }

    [Fact]
    public void StartSessionChoosesSignatureByPlatformAndNeedsOne()
    {
        Game.EndSession();
        int sessions = Game.server.Records("session").Count, mark = Game.Mark();
        Game.manager.StartSession("", "");
        Host.Run(0.3f);
        Assert.Contains("WARNING: No signature given", Game.Since(mark));
        Assert.Equal(sessions, Game.server.Records("session").Count);

        Application.platform = RuntimePlatform.IPhonePlayer;
        Game.StartSession();
        Application.platform = RuntimePlatform.Android;
        Assert.Equal(Session.sessionId + " ios-key", Game.server.Records("session").Last());
    }

    [Fact]
    public void FullpageClickOpensMarketAndCloseHides()
    {
        Game.StartSession();
        int hidden = 0, mark = Game.Mark();
        Game.manager.ShowFullpage(() => hidden++);
        Game.RunUntil(() => FullpageAd.Instance.adImage != null && FullpageAd.Instance.closeBtnImage != null);
        Assert.Equal(1, Game.Count("impression", "fullpage-1"));
        Game.Tap(300, 600);
        Game.RunUntil(() => Game.Count("click", "fullpage-1") == 1);
        Assert.Contains("OpenURL: market://details?id=com.example.fullpage", Game.Since(mark));
        Game.Tap(548, 125);
        Host.Run(0.3f);
        Assert.Equal(1, hidden);
        Assert.Equal(1, Game.Count("click", "fullpage-1"));
        Assert.Empty(Host.drawn);
    }

    [Fact]
    public void FullpageWithNoAdInTimeHides()
    {
        Game.StartSession();
        var session = Session.sessionId;
        var timeout = Constants.CACHE_TIMEOUT;
        Session.sessionId = "unknown";
        Constants.CACHE_TIMEOUT = 0.5f;
        int hidden = 0;
        Game.manager.ShowFullpage(() => hidden++);
        Game.RunUntil(() => hidden == 1);
        Session.sessionId = session;
        Constants.CACHE_TIMEOUT = timeout;
        Assert.Null(FullpageAd.Instance.adImage);
    }

    [Fact]
    public void MediumBannerClickAndHide()
    {
        Banner(Game.manager.ShowMedium, Game.manager.HideMedium, () => MediumAd.Instance.adImage, "medium", 320, 1070);
    }

    [Fact]
    public void NormalBannerClickAndHide()
    {
        Banner(Game.manager.ShowNormal, Game.manager.HideNormal, () => NormalAd.Instance.adImage, "normal", 320, 600);
    }

    static void Banner(System.Action<VoidTypeCallback> show, System.Action hide, System.Func<Texture2D> image, string name, float x, float y)
    {
        Game.StartSession();
        int hidden = 0, mark = Game.Mark();
        show(() => hidden++);
        Game.RunUntil(() => image() != null && Game.Count("impression", name + "-1") == 1);
        Game.Tap(2, 2);
        Game.Tap(x, y);
        Game.RunUntil(() => Game.Count("click", name + "-1") == 1);
        Assert.Contains("OpenURL: market://details?id=com.example." + name, Game.Since(mark));
        hide();
        Assert.Equal(1, hidden);
        Game.Tap(x, y);
        Host.Run(0.3f);
        Assert.Equal(1, Game.Count("click", name + "-1"));
    }
}

public class IconAndRecommendTests
{
    [Fact]
    public void IconBottomRightThenInCornerNamedAndHide()
    {
        Game.StartSession();
        int shown = Game.Count("impression", "icon-1"), mark = Game.Mark();
        Game.manager.ShowIcon();
        Game.RunUntil(() => Game.Count("impression", "icon-1") == shown + 1);
        Game.Tap(586, 1082);
        Game.RunUntil(() => Game.Count("click", "icon-1") == 1);
        Assert.Contains("OpenURL: market://details?id=com.example.icon", Game.Since(mark));

        Game.manager.ShowIcon(IconPosition.TopLeft, 10, 20);
        Game.RunUntil(() => Game.Count("impression", "icon-1") == shown + 2);
        Game.Tap(586, 1082);
        Game.Tap(74, 94);
        Game.RunUntil(() => Game.Count("click", "icon-1") == 2);
        Game.manager.HideIcon();
        Game.Tap(74, 94);
        Host.Run(0.3f);
        Assert.Equal(2, Game.Count("click", "icon-1"));
    }

    [Fact]
    public void RecommendInstallsTheAppTappedAndBackHides()
    {
        Game.StartSession();
        int hidden = 0, mark = Game.Mark();
        Game.manager.ShowRecommend(() => hidden++);
        Game.RunUntil(() => Host.drawn.Any(d => d.StartsWith("button 480,240 140x60 install.png")));
        Assert.Equal(new[] { 1, 1, 1 }, new[] { "rec-1", "rec-2", "rec-3" }.Select(app => Game.Count("impression", app)));
        Assert.Contains(Host.drawn, d => d.EndsWith("label 140,220 320x40 Sky Racer"));
        Game.Tap(550, 270);
        Game.RunUntil(() => Game.Count("click", "rec-2") == 1);
        Assert.Contains("OpenURL: market://details?id=com.example.rec-2", Game.Since(mark));
        Assert.Equal(0, Game.Count("click", "rec-1") + Game.Count("click", "rec-3"));
        Game.Tap(40, 44);
        Host.Run(0.1f);
        Assert.Equal(1, hidden);
        Assert.Empty(Host.drawn);
    }

    [Fact]
    public void ShowRecommendUsesWhatCacheRecommendFetched()
    {
        Game.StartSession();
        Game.manager.CacheRecommend();
        Game.RunUntil(() => RecommendAd.Instance.cacheFetchDataRecommend != null && RecommendAd.Instance.cacheDownloadCount == 3);
        Game.manager.ShowRecommend(null);
        Game.RunUntil(() => Game.Count("impression", "rec-3") == 1);
        Assert.Equal(1, Game.Count("fetch", "4"));
        Game.Tap(40, 44);
    }
}
