/*
 * Named color whose RGB string is stored as given and always returned in lower case.
 */
using System;

namespace Reader.Functional.Objects
{
	public class RColor
	{
		private string rgb;

		public String Name
		{
			get;
			set;
		}

		public String RGB
		{
			get
			{
				return rgb.ToLower();
			}
			set
			{
				rgb = value;
			}
		}	
	}
}
