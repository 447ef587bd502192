/*
 * Base class for bindable data. It implements INotifyPropertyChanged and caches one
 * PropertyChangedEventArgs per property name, so repeated notifications reuse the same object.
 * Delete drops every subscriber.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Yukarinette.Data {
	/// <summary>
	/// MVVMのデータ移送部分の基底のリワーク.
	/// </summary>
	public abstract class YukarinetteBaseData : INotifyPropertyChanged {
		public event PropertyChangedEventHandler PropertyChanged;
		private Dictionary<string, PropertyChangedEventArgs> _PropertyChangedEventArgsDic;

		public YukarinetteBaseData() {
			this.PropertyChanged = null;
			this._PropertyChangedEventArgsDic = new Dictionary<string, PropertyChangedEventArgs>();
		}

		/// <summary>
		/// CallerMemberName supplies the calling property's name when none is passed. The args are
		/// cached on first use, even if nobody is subscribed.
		/// </summary>
		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "") {
			if (this._PropertyChangedEventArgsDic.ContainsKey(propertyName)) {
				if (this.PropertyChanged != null) {
					this.PropertyChanged(this, this._PropertyChangedEventArgsDic[propertyName]);
				}
				return;
			}
			var args = new PropertyChangedEventArgs(propertyName);
			if (this.PropertyChanged != null) {
				this.PropertyChanged(this, args);
			}
			this._PropertyChangedEventArgsDic[propertyName] = args;
		}

		/// <summary>
		/// イベント情報の削除
		/// </summary>
		public virtual void Delete() {
			this.PropertyChanged = null;
		}
	}

}
