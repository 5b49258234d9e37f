/*
 * Returns an enum value's Description attribute text through reflection, or the member name when
 * no such attribute is present.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace JalleTro.Library.Extensions
{
	public static class EnumExtensions
	{
		public static string GetEnumDescription(this System.Enum value)
		{
			// A value with no named member, such as an undefined number, makes GetField return
			// null, and this line then throws.
			DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

			if(attributes != null && attributes.Length > 0)
			{
				return attributes[0].Description;
			}
			else
			{
				return value.ToString();
			}
		}
	}
}
