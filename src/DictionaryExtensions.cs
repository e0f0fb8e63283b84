/*
 * Returns a new dictionary holding the source's entries ordered by random keys; the source is
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class DictionaryExtensions {
  public static Dictionary<TKey, TValue> Shuffle<TKey, TValue>(this Dictionary<TKey, TValue> source) {
    var r = new Random();
    return source.OrderBy(x => r.Next()).ToDictionary(item => item.Key, item => item.Value);
  }
}
