// Stand-in for NaughtyAttributes: inspector-only attributes (no run-time effect).
using System;

namespace NaughtyAttributes
{
    public enum EColor { Clear, White, Black, Gray, Red, Pink, Orange, Yellow, Green, Blue, Indigo, Violet }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ShowIfAttribute : Attribute
    {
        public string Condition { get; }
        public object EnumValue { get; }
        /// <summary>
        /// NaughtyAttributes also has a constructor taking an EConditionOperator and several
        /// condition names, which this stub lacks; here only one condition, or one enum field with
        /// one value, is held.
        /// </summary>
        public ShowIfAttribute(string condition) { Condition = condition; }
        public ShowIfAttribute(string enumName, object enumValue) { Condition = enumName; EnumValue = enumValue; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class HideIfAttribute : Attribute
    {
        public string Condition { get; }
        public object EnumValue { get; }
        public HideIfAttribute(string condition) { Condition = condition; }
        public HideIfAttribute(string enumName, object enumValue) { Condition = enumName; EnumValue = enumValue; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class AllowNestingAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ButtonAttribute : Attribute
    {
        public string Text { get; }
        public ButtonAttribute(string text = null) { Text = text; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class HorizontalLineAttribute : Attribute
    {
        public float Height { get; }
        public EColor Color { get; }
        public HorizontalLineAttribute(float height = 2, EColor color = EColor.Gray) { Height = height; Color = color; }
    }
}
