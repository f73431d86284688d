/*
 * BitmapTypedValue pairs a boxed value with its property type. The encoder reads an ImageQuality
 * entry, accepting float values only.
 */
using System;
using System.Collections.Generic;

namespace Windows.Graphics.Imaging {
	sealed class BitmapTypedValue {
		public BitmapTypedValue(object value, Windows.Foundation.PropertyType type) { Value = value; Type = type; }
		public object Value { get; }
		public Windows.Foundation.PropertyType Type { get; }
	}
	sealed class BitmapPropertySet: Dictionary<string, BitmapTypedValue> { }
}
