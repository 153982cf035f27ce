using System;

namespace AnalyzeUI.Localization;

/// <summary>
/// Names the text that shows an enum member.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class LangAttribute : Attribute
{
    public LangAttribute(LangKey key)
    {
        Key = key;
    }

    public LangKey Key { get; }
}
