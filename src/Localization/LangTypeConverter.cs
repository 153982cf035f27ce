using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using LUE.Localization;

namespace AnalyzeUI.Localization;

/// <summary>
/// Shows an enum value as the text of its Lang attribute's key; a member without one shows its
/// name.
/// </summary>
public class LangTypeConverter : EnumConverter
{
    public LangTypeConverter(Type type) : base(type)
    {
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        if (destinationType == typeof(string) && value is Enum member)
        {
            var attribute = member.GetType().GetField(member.ToString())?.GetCustomAttribute<LangAttribute>();
            if (attribute != null)
            {
                return Lang.Get(attribute.Key);
            }
        }
        return base.ConvertTo(context, culture, value, destinationType);
    }
}
