/*
 * Looks up fixed display text by key; an unknown key throws KeyNotFoundException from the
 * dictionary indexer.
 */
using System.Collections.Generic;

public static class TextUtils
{
    static Dictionary<string, string> _texts = new Dictionary<string, string>
    {
        { "intro_text", "Every life you lose comes back to help you." },
        { "intro_text_2", "Spend each life so the next one goes further." }
    };

    public static string getText(string key)
    {
        return _texts[key];
    }
}
