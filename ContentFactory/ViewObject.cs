/*
 * Base for bindable objects, which call Raise from property setters. Each property name gets one
 * PropertyChangedEventArgs, kept in a static dictionary shared by all instances and reused on
 * every later notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ContentFactory {
	/// <summary>
	/// 表示带有属性更改通知的对象。
	/// </summary>
	public abstract class ViewObject : INotifyPropertyChanged {
		public event PropertyChangedEventHandler PropertyChanged;

		private static readonly Dictionary<string, PropertyChangedEventArgs> args = new Dictionary<string, PropertyChangedEventArgs>();

		/// <summary>
		/// 触发 PropertyChanged 事件。
		/// </summary>
		/// <param name="propertyName">属性名称。</param>
		protected void Raise(string propertyName) {
			// With no subscribers nothing is cached or raised.
			if (PropertyChanged != null) {
				if (!args.ContainsKey(propertyName)) args.Add(propertyName, new PropertyChangedEventArgs(propertyName));
				PropertyChanged(this, args[propertyName]);
			}
		}
	}
}
