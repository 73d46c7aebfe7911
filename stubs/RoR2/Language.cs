// Stand-in for Risk of Rain 2 (RoR2), not the game: Language, the English strings of the base content plus what R2API's LanguageAPI adds.
using System.Collections.Generic;

namespace RoR2 {
public partial class Language {
  internal static readonly Dictionary<string,string> english = [];
  public static string GetString(string token){
    if(token==null)return null;
    if(R2API.LanguageAPI.TryGet(token,out var text)||english.TryGetValue(token,out text))return text;
    return token;
  }
}
}
