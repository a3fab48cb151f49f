/*
 * Attribute that carries one fixed string value, readable through Value.
 */
using System;

namespace Mobile.Banners
{
	public class StringValue : System.Attribute
	{
		private string _value;

		public StringValue(string value)
		{
			_value = value;
		}

		public string Value
		{
			get { return _value; }
		}
	}
}
