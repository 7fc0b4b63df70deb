/*
 * Turns "#RRGGBB" or "#RRGGBBAA" (the hash optional, spaces trimmed) into a Color, with each hex
 * pair divided by 255.
 */
using System;
using UnityEngine;

public static class YTool
{
    //"#RRGGBB" 或 "#RRGGBBAA"
    public static Color HexToColor(string hex)
    {
        hex = hex.Trim().TrimStart('#');
        float r = Convert.ToByte(hex.Substring(0, 2), 16) / 255f;
        float g = Convert.ToByte(hex.Substring(2, 2), 16) / 255f;
        float b = Convert.ToByte(hex.Substring(4, 2), 16) / 255f;
        // For example, "#FF8000" gives (1, 0.502, 0, 1). Fewer than six digits throws.
        float a = hex.Length >= 8 ? Convert.ToByte(hex.Substring(6, 2), 16) / 255f : 1f;
        return new Color(r, g, b, a);
    }
}
