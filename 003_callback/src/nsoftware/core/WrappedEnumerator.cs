using System;
using System.Collections;

namespace nsoftware.core {
	/// <summary>
	/// Walks a list of core objects and hands each one out through the wrap function, so callers
	/// see the public wrapper types. Null elements stay null.
	/// </summary>
	internal class WrappedEnumerator : IEnumerator {
		private readonly IEnumerator m_Enumerator;
		private readonly WrapUnwrap wrap;

		internal WrappedEnumerator(IEnumerator enumerator, WrapUnwrap wrap) {
			this.m_Enumerator = enumerator;
			this.wrap = wrap;
		}

		public object Current {
			get {
				object o = m_Enumerator.Current;
				return o != null ? wrap(o) : null;
			}
		}

		public bool MoveNext() {
			return m_Enumerator.MoveNext();
		}

		public void Reset() {
			m_Enumerator.Reset();
		}
	}
}
