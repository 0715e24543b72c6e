/*
 * Appends a pair to the list only when neither key nor value is null; nulls are skipped silently
 * and duplicate keys are kept.
 */
#region using

using System.Collections.Generic;

#endregion

namespace TerminalService.Sdk.Extensions;

public static class KeyValuePairExtension
{
    public static void TryAdd<TKey, TValue>(this List<KeyValuePair<TKey, TValue>> keyValuePair, TKey key, TValue value)
    {
        if (key == null)
            return;

        if (value == null)
            return;

        keyValuePair.Add(new KeyValuePair<TKey, TValue>(key, value));
    }
}
