/*
 * Base attribute for tagging enum members, one per member, and GetAttr, which returns the first
 * EnumAttr or subclass attached to a value's member, or null when none is.
 */
using System;

namespace MelreLio.EnumPattern
{
    [AttributeUsage( AttributeTargets.Field, AllowMultiple = false, Inherited = true )]
    public class EnumAttr : Attribute
    {
        #region Constructors

        public EnumAttr()
        {
        }

        #endregion
    }

    public static class EnumExtension
    {
        public static EnumAttr GetAttr(this Enum value)
        {
            Type type = value.GetType();
            var fieldInfo = type.GetField(value.ToString());

            var attribs = ( EnumAttr[] )fieldInfo.GetCustomAttributes(
             typeof(EnumAttr), false );
            return attribs.Length > 0 ? attribs[0] : null;
        }
    }
}
