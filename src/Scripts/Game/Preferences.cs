/*
 * Reads the map scrolling speed from PlayerPrefs, or 10 when it was never set.
 */
using UnityEngine;

namespace SOLNEVO
{
    public static class Preferences
    {
        public static float MapScrollingSpeed => PlayerPrefs.GetFloat("MapScrollingSpeed", 10f);
    }
}
