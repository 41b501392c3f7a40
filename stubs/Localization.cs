// Stand-in for the game's Localization: the selected language, and a lookup that returns the text
// it is given, as the game's does for words outside its own tables.
using System.Runtime.CompilerServices;

public class Localization
{
    public static Localization instance;
    private readonly string language;

    public Localization(string language) { this.language = language; }

    public string GetSelectedLanguage() => language;

    // Not inlined, so that a Harmony patch on it is seen by every caller.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string Localize(string text) => text;
}
