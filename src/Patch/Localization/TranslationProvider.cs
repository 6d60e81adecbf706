/*
 * Builds the dictionary on the first read of Translations and caches it; a null result is
 * requested again on the next read.
 */
using System.Collections.Generic;

namespace TeslRebornPlugin.Patch.Localization;

internal abstract class TranslationProvider
{
    private Dictionary<string, string> _translations;

    public Dictionary<string, string> Translations => _translations ?? (_translations = GetTranslations());

    protected abstract Dictionary<string, string> GetTranslations();
}
