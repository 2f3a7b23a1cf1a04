/*
 * Serializable list of loading screen tips, each a title with its text.
 */
using System;

[Serializable]
public class LoadingScreenTextResources
{
    [Serializable]
    public class TipTexts
    {
        public string TipTitle;
        public string TipText;
    }

    public TipTexts[] TipsTexts;
}
