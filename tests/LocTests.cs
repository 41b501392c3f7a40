/*
 * Checks the core's translation layer in the Chinese game that Game starts. It covers RhLoc.T on
 * plain, padded, template and multi-line text, English and unknown languages, and a broken
 * translation file. It also covers the game's own Localize, drawn TMP and legacy labels,
 * RhLoc.Fit's shrinking of labels that overflow, and compendium pages. Every test shares one
 * process and its static state, so a test that changes the language restores Chinese before it
 * ends.
 */
using System.IO;
using System.Linq;
using RuneheimCore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocTests
{
    // A frame first: the language is checked at most once a frame.
    public LocTests() => Game.Run(0.05f);

    [Fact]
    public void TranslatesExactTrimmedTemplateAndMultiLineTextWithLaterFoldersOverriding()
    {
        // Surrounding spaces are kept around the translation; "Skill: Woodcutting" matches "Skill:
        // {0}" and its argument is translated too, giving 技能：伐木; "Oak 5 logs" takes the more
        // specific "Oak {0} logs"; each line of multi-line text is looked up alone, an unknown
        // line staying English; Shield comes from the test mods' folder, not the core's 盾.
        Assert.Equal("剑", RhLoc.T("Sword"));
        Assert.Equal("  剑 ", RhLoc.T("  Sword "));
        Assert.Equal("技能：伐木", RhLoc.T("Skill: Woodcutting"));
        Assert.Equal("5根橡木", RhLoc.T("Oak 5 logs"));
        Assert.Equal("第一行\n第二行\nThird", RhLoc.T("First line\nSecond line\nThird"));
        Assert.Equal("大盾", RhLoc.T("Shield"));
        Assert.Equal("Unknown", RhLoc.T("Unknown"));
    }

    [Fact]
    public void EnglishAndLanguagesWithoutEntriesStayAsGivenAndABrokenFileIsSkipped()
    {
        // The finally puts Chinese back even when an assert fails, since every later test shares
        // the language.
        try
        {
            // English stays untranslated although the core has an English.json mapping Sword to
            // Blade; Klingon has no file at all; in both, RhLoc reports itself inactive.
            foreach (string language in new[] { "English", "Klingon" })
            {
                Localization.instance = new Localization(language);
                Game.Run(0.05f);
                Assert.False(RhLoc.Active);
                Assert.Equal("Sword", RhLoc.T("Sword"));
            }
        }
        finally { Localization.instance = new Localization("Chinese"); }

        string broken = Directory.CreateTempSubdirectory("broken").FullName;
        File.WriteAllText(Path.Combine(broken, "Chinese.json"), """{"Sword": "X", "Bow": "\u12"}""");
        RhLoc.AddFolder(broken);
        Game.Run(0.05f);
        Assert.Equal("剑", RhLoc.T("Sword"));
        Assert.Contains($"[Warning: Runeheim Core] Translation {Path.Combine(broken, "Chinese.json")}", Game.Disk);
    }

    /// <summary>
    /// The game's own lookup gives the same result as RhLoc.T, so text fetched through the game is
    /// translated too.
    /// </summary>
    [Fact]
    public void TheGamesLookupReturnsTheTranslation() =>
        Assert.Equal("技能：伐木", Localization.instance.Localize("Skill: Woodcutting"));

    [Fact]
    public void DrawnLabelsAreTranslatedAsTheirTextChangesAndShrunkWhenTheyNoLongerFit()
    {
        var tmp = new GameObject().AddComponent<TMP_Text>();
        tmp.text = "Start";
        tmp.fontSize = 20;
        tmp.textWrappingMode = TextWrappingModes.NoWrap;
        tmp.rectTransform.rect = new Rect(0, 0, 60, 30);
        var legacy = new GameObject().AddComponent<Text>();
        legacy.text = "Sword";
        // Over a second of frames passes before the labels are first checked, while the legacy
        // label's later change of text is asserted translated after a single frame.
        Game.Run(1.1f);
        Assert.Equal("开始游戏吧", tmp.text);
        Assert.True(tmp.enableAutoSizing);
        Assert.Equal("剑", legacy.text);

        legacy.text = "Skill: Woodcutting";
        Game.Run(0.05f);
        Assert.Equal("技能：伐木", legacy.text);
    }

    [Fact]
    public void FitShrinksATmpLabelOnlyWhenItsTextDoesNotFit()
    {
        TMP_Text Label(string text, float width, float height, TextWrappingModes wrap = TextWrappingModes.Normal)
        {
            var t = new TMP_Text { text = text, fontSize = 20, textWrappingMode = wrap };
            t.rectTransform.rect = new Rect(0, 0, width, height);
            return t;
        }
        // 18 characters at 20 are 180 wide: two rows, 40 tall, at a width of 100.
        var fits = Label("A rather long line", 100, 40);
        // tall is 30 high, under the 40 that two rows need; wide does not wrap, so its one
        // 180-wide row passes 100; unlaid has a 0×0 rect and is left alone; auto already
        // auto-sizes with a floor of 18.
        var tall = Label("A rather long line", 100, 30);
        var wide = Label("A rather long line", 100, 40, TextWrappingModes.NoWrap);
        var unlaid = Label("A rather long line", 0, 0);
        var auto = Label("Sword", 100, 40);
        auto.enableAutoSizing = true;
        auto.fontSizeMin = 18;
        foreach (var t in new[] { fits, tall, wide, unlaid, auto }) RhLoc.Fit(t, 20);

        Assert.Equal(new[] { false, true, true, false }, new[] { fits, tall, wide, unlaid }.Select(t => t.enableAutoSizing));
        // A shrunk label gets the size passed to Fit, 20, as its maximum and seven tenths of it,
        // 14, as its minimum; a label already auto-sizing only has its floor lowered, from 18 to
        // 14.
        Assert.Equal((20f, 14f), (tall.fontSizeMax, tall.fontSizeMin));
        Assert.Equal(14f, auto.fontSizeMin);
    }

    [Fact]
    public void FitShrinksALegacyLabelOnlyWhenItsTextDoesNotFit()
    {
        Text Label(string text, float width, float height, HorizontalWrapMode wrap = HorizontalWrapMode.Wrap)
        {
            var t = new Text { text = text, fontSize = 10, horizontalOverflow = wrap };
            t.rectTransform.rect = new Rect(0, 0, width, height);
            return t;
        }
        // "Sword" is 25 wide; three lines are 30 tall.
        var fits = Label("Sword", 30, 10);
        var wide = Label("Sword", 20, 10, HorizontalWrapMode.Overflow);
        var tall = Label("A\nB\nC", 30, 20);
        var overflowing = Label("A\nB\nC", 30, 20, HorizontalWrapMode.Overflow);
        var best = Label("Sword", 20, 10);
        best.resizeTextForBestFit = true;
        foreach (var t in new[] { fits, wide, tall, overflowing, best }) RhLoc.Fit(t, 10);

        Assert.Equal(new[] { false, true, true, false }, new[] { fits, wide, tall, overflowing }.Select(t => t.resizeTextForBestFit));
        // Again seven tenths: a maximum of 10 and a minimum of 7; a label already on best fit is
        // left untouched, its maximum staying 0.
        Assert.Equal((10, 7), (tall.resizeTextMaxSize, tall.resizeTextMinSize));
        Assert.Equal(0, best.resizeTextMaxSize);
    }

    [Fact]
    public void CompendiumPagesAreSortedByOrderAndTheSameTitleReplacesAPage()
    {
        // Skills at 20 is replaced by Skills at 5 rather than joined by it, so two pages remain
        // and sorting by Order puts Skills (5) before Zones (10); Register returns the page now
        // stored.
        RhCompendium.Register(new RhCompendium.Page { Title = "Skills", Order = 20 });
        RhCompendium.Register(new RhCompendium.Page { Title = "Zones", Order = 10 });
        var again = RhCompendium.Register(new RhCompendium.Page { Title = "Skills", Order = 5 });
        Assert.Equal(new[] { "Skills", "Zones" }, RhCompendium.Pages.Select(p => p.Title));
        Assert.Same(again, RhCompendium.Pages[0]);
    }
}
