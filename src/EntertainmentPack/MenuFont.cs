namespace EntertainmentPack;

using UnityEngine;
using System;

/// <summary>
/// All view text is drawn and measured here. Measures are fixed estimates at a font size: a
/// character is .56 of the size wide and a line 1.25 of it high, rounded up, so 10 gives 13.
/// </summary>
internal static class MenuFont {
    internal static void Draw(Rect rect,string text,GUIStyle style)=>GUI.Label(rect,text,style);
    /// <summary>
    /// The widest line; "Talvaza" at 35 gives 7×35×.56 = 137.2.
    /// </summary>
    internal static float Width(string text,int size){int longest=0;foreach(var line in text.Split('\n'))longest=Math.Max(longest,line.Length);return longest*size*.56f;}
    /// <summary>
    /// Every line break starts a line, words wrap at spaces, and a word longer than a line is cut
    /// across as many lines as it needs. An empty text still takes one line.
    /// </summary>
    internal static float Height(string text,float width,int size){int fits=Math.Max(1,(int)(width/(size*.56f))),lines=0;
        foreach(var paragraph in text.Split('\n')){int column=0;lines++;foreach(var word in paragraph.Split(' ')){int need=column==0?word.Length:column+1+word.Length;if(need<=fits){column=need;continue;}if(column>0)lines++;column=word.Length;while(column>fits){lines++;column-=fits;}}}
        return lines*Mathf.Ceil(size*1.25f);}
}
