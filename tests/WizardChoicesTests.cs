/*
 * Checks two wizard helpers: the app description is picked by a case-insensitive language code,
 * with other codes falling back to the default text, and the keyboard navigator cycles focus
 * through added items, wrapping at both ends and acting on the current one.
 */
using UIApplication.Models.Utils;
using Xunit;

namespace UIApplication.Tests;

public class WizardChoicesTests
{
    [Fact]
    public void DescriptionFollowsTheLanguageCodeAndFallsBackToTheDefault()
    {
        var localization = InstallChainTests.NewApp("Viewer").Localization;

        Assert.Equal("Viewer zum Scannen", localization.Get(LocalizationConverter.ConvertLanguage("de")));
        Assert.Equal("Viewer zum Scannen", localization.Get(LocalizationConverter.ConvertLanguage("DE")));
        // Both "fr" and the unknown "xx" get the same text.
        Assert.Equal("Viewer for scanning", localization.Get(LocalizationConverter.ConvertLanguage("fr")));
        Assert.Equal("Viewer for scanning", localization.Get(LocalizationConverter.ConvertLanguage("xx")));
    }

    /// <summary>
    /// Each callback appends to the shared log, so the test can check the exact order.
    /// </summary>
    private sealed class Item(string name, List<string> log) : Views.Utils.Tabbable
    {
        public void FocusObject() => log.Add("focus " + name);
        public void PerformAction() => log.Add("act " + name);
        public void UnfocusObject() => log.Add("unfocus " + name);
    }

    [Fact]
    public void KeyboardNavigatorWrapsAtBothEndsAndActsOnTheCurrentItem()
    {
        var log = new List<string>();
        var navigator = new Views.Utils.KeyboardNavigator(new Item("placeholder", log));
        foreach (var name in new[] { "a", "b", "c" }) navigator.AddItem(new Item(name, log));

        navigator.Previous();              // a -> c, wrapping before the first
        navigator.Action();
        navigator.Next();                  // c -> a, wrapping past the last
        navigator.Next();                  // a -> b

        // Each move logs the old item's unfocus, the placeholder's focus, then the new item's
        // focus.
        Assert.Equal(new[] { "unfocus a", "focus placeholder", "focus c", "act c",
            "unfocus c", "focus placeholder", "focus a", "unfocus a", "focus placeholder", "focus b" }, log);
    }
}
